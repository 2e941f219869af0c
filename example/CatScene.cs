/*
 * Assembles the demo scene in code. It clears the frame loop and creates the shared fur settings
 * and two materials. It then adds a camera, a ground collider, four cats, a clickable seat, the
 * parade and an hourglass, and returns them together. BuildCat reads settings and both materials
 * from the instance, so Build assigns those before the first cat, and every cat shares them. The
 * layer constants tie the colliders to each cat's masks.
 */
using UnityEngine;

/// <summary>
/// The one scene, built in code as the engine would load it: a player cat, a second cat, a seat,
/// a parade of two cats re-randomized by TriggerCatCustomizers, and an hourglass.
/// </summary>
public class CatScene
{
    /// <summary>
    /// Masks are built as 1 &lt;&lt; layer, so ground checks get 256 and click hits get 1 &lt;&lt;
    /// 9 = 512.
    /// </summary>
    public const int groundLayer = 8;
    public const int clickableLayer = 9;

    public CatTextureSettings settings;
    public Material bodyMaterial;
    public Material eyesMaterial;
    public Camera camera;
    public GameObject ground;
    public GameObject footsteps;
    public GameObject player;
    public GameObject npc;
    public Seat seat;
    public TriggerCatCustomizers parade;
    public Hourglass hourglass;

    public static CatScene Build()
    {
        // Runs first because every AddComponent registers with the frame loop. Without it, objects
        // from an earlier Build would keep receiving messages, and time would not restart at zero.
        EngineLoop.Reset();
        CatScene scene = new CatScene();
        scene.settings = BuildSettings();
        scene.bodyMaterial = new Material { name = "Cat Body" };
        scene.eyesMaterial = new Material { name = "Cat Eyes" };

        // Above and behind the player, looking down at the ground plane y = 0.
        scene.camera = new GameObject("Main Camera").AddComponent<Camera>();
        // With the 35 degree pitch, forward becomes about (0, -0.57, 0.82). From (0, 6, -7) the
        // view centre meets the ground about 10.5 units out, near (0, 0, 1.6), just ahead of the
        // player.
        scene.camera.transform.position = new Vector3(0, 6, -7);
        scene.camera.transform.rotation = Quaternion.Euler(35, 0, 0);

        // The ground is the plane y = 0; a large sphere touching it from below gives it a collider.
        scene.ground = new GameObject("Ground");
        scene.ground.layer = groundLayer;
        scene.ground.transform.position = new Vector3(0, -1000, 0);
        // A cat's 0.3 collider at y = 0 is 1000 from this centre, within 1000.3, so a cat at
        // ground level overlaps it.
        scene.ground.AddComponent<SphereCollider>().radius = 1000;

        scene.footsteps = new GameObject("Footsteps");
        scene.footsteps.SetActive(false);

        scene.player = scene.BuildCat("Player", new Vector3(0, 0, 0), true);
        scene.player.GetComponent<MovementController>().destinationFootsteps = scene.footsteps.transform;
        scene.npc = scene.BuildCat("Cat", new Vector3(-3, 0, 0), false);

        GameObject seatObject = new GameObject("Seat");
        // Layer 9 matches each cat's navHitLayerMask.
        seatObject.layer = clickableLayer;
        seatObject.transform.position = new Vector3(3, 0, 3);
        seatObject.AddComponent<SphereCollider>().radius = 0.5f;
        scene.seat = seatObject.AddComponent<Seat>();
        scene.seat.interactionRange = 1.5f;
        // Child sets a world position, so this point is 0.5 above the seat's centre. The 180
        // degree yaw turns it to face -z, toward the camera side.
        scene.seat.sittingWP = Child(seatObject, "Sitting WP", new Vector3(3, 0.5f, 3));
        scene.seat.sittingWP.rotation = Quaternion.Euler(0, 180, 0);
        // One unit from the seat toward -z at ground level, inside the 1.5 interaction range.
        scene.seat.standingWP = Child(seatObject, "Standing WP", new Vector3(3, 0, 2));
        HoverMessage hover = seatObject.AddComponent<HoverMessage>();
        hover.message = Child(seatObject, "Seat Message", new Vector3(3, 1.5f, 3)).gameObject;
        hover.message.SetActive(false);

        scene.parade = new GameObject("Parade").AddComponent<TriggerCatCustomizers>();
        scene.parade.catCustomizers = new[]
        {
            scene.BuildCat("Parade Cat 1", new Vector3(-2, 0, 6), false).GetComponent<CatCustomizer>(),
            scene.BuildCat("Parade Cat 2", new Vector3(2, 0, 6), false).GetComponent<CatCustomizer>(),
        };

        scene.hourglass = new GameObject("Hourglass").AddComponent<Hourglass>();
        scene.hourglass.fill = new GameObject("Fill").AddComponent<RectTransform>();
        scene.hourglass.value = 0.5f;
        return scene;
    }

    GameObject BuildCat(string name, Vector3 position, bool playerControlled)
    {
        GameObject cat = new GameObject(name);
        cat.transform.position = position;
        Rigidbody rb = cat.AddComponent<Rigidbody>();
        cat.AddComponent<SphereCollider>().radius = 0.3f;
        Animator animator = cat.AddComponent<Animator>();
        cat.AddComponent<AudioSource>();
        SkinnedMeshRenderer body = cat.AddComponent<SkinnedMeshRenderer>();
        body.sharedMaterial = bodyMaterial;

        GameObject eyes = Child(cat, name + " Eyes", position).gameObject;
        // Blinker finds this renderer with GetComponent in its Start, so both must sit on the eyes
        // object.
        SkinnedMeshRenderer eyesRenderer = eyes.AddComponent<SkinnedMeshRenderer>();
        eyesRenderer.sharedMaterial = eyesMaterial;
        Blinker blinker = eyes.AddComponent<Blinker>();

        CatCustomizer customizer = cat.AddComponent<CatCustomizer>();
        customizer.body = body;
        customizer.eyes = eyesRenderer;
        customizer.blinker = blinker;
        customizer.textureSettings = settings;

        Emoter emoter = cat.AddComponent<Emoter>();
        emoter.animator = animator;
        emoter.rb = rb;
        emoter.catRenderer = body;
        emoter.playerControlled = playerControlled;

        MovementController movement = cat.AddComponent<MovementController>();
        movement.animator = animator;
        // The same flag sets Emoter.playerControlled above, so only the player cat takes input.
        movement.acceptsPlayerInput = playerControlled;
        movement.useNavAI = true;
        movement.jumpSpeed = 4;
        movement.groundCheck = Child(cat, name + " Ground Check", position);
        movement.groundLayerMask.value = 1 << groundLayer;
        movement.navHitLayerMask.value = 1 << clickableLayer;
        return cat;
    }

    /// <summary>
    /// Parents first and then assigns position, which Transform treats as world space. Under an
    /// unrotated, unscaled parent at (3, 0, 3), the point (3, 1.5, 3) becomes local (0, 1.5, 0).
    /// </summary>
    static Transform Child(GameObject parent, string name, Vector3 position)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent.transform);
        child.position = position;
        return child;
    }

    /// <summary>
    /// Creates the one settings asset all cats share: dark-to-light ramps for base, eyes, nose and
    /// ears, two eye texture pairs, a blink pair, and two fur patterns.
    /// </summary>
    static CatTextureSettings BuildSettings()
    {
        CatTextureSettings settings = ScriptableObject.CreateInstance<CatTextureSettings>();
        settings.baseColorGradient = Ramp(new Color(0.2f, 0.15f, 0.1f), new Color(1, 0.95f, 0.9f));
        settings.eyeColorGradient = Ramp(new Color(0.3f, 0.6f, 0.1f), new Color(0.9f, 0.7f, 0.1f));
        settings.noseColorGradient = Ramp(new Color(0.1f, 0.05f, 0.05f), new Color(1, 0.6f, 0.7f));
        settings.earColorGradient = Ramp(new Color(0.3f, 0.2f, 0.2f), new Color(1, 0.7f, 0.7f));
        settings.eyes = new[] { Pair(), Pair() };
        settings.blinkEye = Pair();
        settings.furPatterns = new[]
        {
            new FurPattern { title = "Tabby", baseColor = Ramp(new Color(0.3f, 0.2f, 0.1f), new Color(0.9f, 0.6f, 0.3f)), diffuse = new Texture2D(64, 64),
                red = Ramp(Color.black, Color.white), green = Ramp(new Color(0.2f, 0.1f, 0), new Color(0.6f, 0.4f, 0.2f)), blue = Ramp(Color.white, Color.black) },
            new FurPattern { title = "Tuxedo", baseColor = Ramp(Color.black, new Color(0.3f, 0.3f, 0.3f)), diffuse = new Texture2D(64, 64),
                red = Ramp(Color.white, Color.white), green = Ramp(Color.black, Color.white), blue = Ramp(new Color(0.5f, 0.5f, 0.5f), Color.white),
                eyelidColor = FurPattern.MatchColor.red },
        };
        return settings;
    }

    /// <summary>
    /// Keys the colour at times 0 and 1 and holds alpha at 1 at both ends, so the ramp is opaque
    /// throughout.
    /// </summary>
    public static Gradient Ramp(Color from, Color to)
    {
        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
        return gradient;
    }

    // Blank placeholder textures.
    static DiffuseNormalPair Pair()
    {
        return new DiffuseNormalPair { diffuse = new Texture2D(32, 32), normal = new Texture2D(32, 32) };
    }
}
