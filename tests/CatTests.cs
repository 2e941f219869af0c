/*
 * Drives the cat example frame by frame and checks what it leaves behind. The constructor seeds
 * Random, clears Globals.inDialogue and builds a fresh scene. Tests then write the InputDevice
 * mouse position, held buttons and axes, and call context-menu methods through Menu. They advance
 * time with EngineLoop.Step in 1/60 s frames and read back transforms, velocity, blend-shape
 * weights, material colours and animator state. Click and Press hold a button for whole frames, so
 * the scene sees each press and release in a frame of its own. Parallel runs are off because tests
 * write static state such as inDialogue and InputDevice.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene, drives it through the input stand-in, context menus and
/// public calls, steps frames and reads the result back.
/// </summary>
public class CatTests
{
    /// <summary>
    /// Length of one Step, so an expectation such as acceleration * frameTime is one frame's change
    /// at 60 frames a second.
    /// </summary>
    const float frameTime = 1f / 60;

    readonly CatScene scene;
    readonly GameObject player;
    readonly MovementController movement;
    readonly Emoter emoter;
    readonly Rigidbody rb;

    public CatTests()
    {
        // xUnit makes a new instance for each test, so this runs before every one; the fixed seed
        // makes the Random draws repeat from run to run.
        UnityEngine.Random.InitState(7);
        // inDialogue is static and outlives a test, so it is cleared before the scene is built.
        Globals.inDialogue = false;
        scene = CatScene.Build();
        player = scene.player;
        movement = player.GetComponent<MovementController>();
        emoter = player.GetComponent<Emoter>();
        rb = player.GetComponent<Rigidbody>();
    }

    static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step(frameTime);
        }
    }

    /// <summary>
    /// done is checked before every frame and once after the loop, so a condition that already
    /// holds steps nothing, and at most maxFrames frames run; 300 frames is five seconds.
    /// </summary>
    static bool StepUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Step();
        }
        return done();
    }

    // Calls a context menu item as the editor does.
    static void Menu(object target, string item)
    {
        // Only public methods are searched, and Single throws unless exactly one carries a
        // ContextMenu with this item text, so a renamed or duplicated item fails here; the method
        // is called with no arguments.
        target.GetType().GetMethods().Single(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == item).Invoke(target, null);
    }

    // Puts the mouse over a world point of the scene's camera.
    void PointAt(Vector3 point)
    {
        Camera camera = scene.camera;
        // Undoing the camera's rotation about its position gives the point in camera space: x
        // right, y up, z ahead.
        Vector3 p = Quaternion.Inverse(camera.transform.rotation) * (point - camera.transform.position);
        float tanHalf = MathF.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float aspect = (float)camera.pixelWidth / camera.pixelHeight;
        // Perspective projection: x/z and y/z over tan(fov/2) span -1..1 across the view, and x is
        // also divided by the aspect, treating fieldOfView as vertical. These are then mapped to
        // pixels from the bottom-left. A point straight ahead (x = y = 0) lands at the screen
        // centre; a point behind the camera (z < 0) comes out mirrored.
        InputDevice.mousePosition = new Vector3((p.x / p.z / tanHalf / aspect + 1) * 0.5f * camera.pixelWidth, (p.y / p.z / tanHalf + 1) * 0.5f * camera.pixelHeight, 0);
    }

    // Presses Fire1 over a point for two frames, as a short click lasts.
    void Click(Vector3 point)
    {
        PointAt(point);
        InputDevice.buttonsHeld.Add("Fire1");
        // The first held frame; Press adds one more held frame and one released frame, so a click
        // spans three frames.
        Step();
        Press("Fire1");
    }

    /// <summary>
    /// Each Press costs exactly two frames, which tests count when they later step a fixed number
    /// of frames.
    /// </summary>
    static void Press(string button)
    {
        InputDevice.buttonsHeld.Add(button);
        Step();
        InputDevice.buttonsHeld.Remove(button);
        Step();
    }

    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, was {actual}");
    }

    /// <summary>
    /// Horizontal distance only, so a cat on the ground is compared with a target whatever their
    /// heights.
    /// </summary>
    static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));

    /// <summary>
    /// Checks that a drawn look is in range and fully applied. Every 0..1 parameter stays in 0..1,
    /// and scale lies within the settings bounds and is the transform's y scale. Each blend weight
    /// is exactly its parameter times 100, and the material slots hold the customizer's colours.
    /// The textures come from the settings lists, and pitch in 0.75..1.5 is copied to the
    /// AudioSource.
    /// </summary>
    static void AssertDrawnLook(CatCustomizer cat, CatTextureSettings settings)
    {
        foreach (float p in new[] { cat.gender, cat.obesity, cat.noseSize, cat.earSize, cat.mouthClose, cat.mouthHappySad, cat.mouthSmall })
        {
            Assert.InRange(p, 0, 1);
        }
        Assert.InRange(cat.scale, settings.minScale, settings.maxScale);
        Assert.Equal(cat.scale, cat.transform.localScale.y);
        Assert.Equal(cat.gender * 100, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_FEMALE));
        Assert.Equal(cat.obesity * 100, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_OBESITY));
        Assert.Equal(cat.noseSize * 100, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_NOSE_BIGGER));
        Assert.Equal(cat.mouthSmall * 100, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_SMALL));

        Material body = cat.body.sharedMaterial;
        Assert.Equal(cat.baseColor, body.color);
        Assert.Equal(cat.noseColor, body.GetColor("_Tint3r"));
        Assert.Equal(cat.whiskerColor, body.GetColor("_Tint3g"));
        Assert.Equal(cat.earColor, body.GetColor("_Tint3b"));
        Assert.Equal(cat.furColorR, body.GetColor("_Tint1r"));
        Assert.Equal(cat.furColorG, body.GetColor("_Tint1g"));
        Assert.Equal(cat.furColorB, body.GetColor("_Tint1b"));
        Assert.Contains(settings.furPatterns, f => f.diffuse == body.GetTexture("_Tex1"));

        Material eyes = cat.blinker.openMaterial;
        Assert.Equal(cat.eyeColor, eyes.GetColor("_Tint1r"));
        Assert.Equal(cat.eyeLidColor, eyes.GetColor("_Tint1b"));
        Assert.Contains(settings.eyes, e => e.diffuse == eyes.GetTexture("_Tex1") && e.normal == eyes.GetTexture("_Bump1"));
        Assert.InRange(cat.pitch, 0.75f, 1.5f);
        Assert.Equal(cat.pitch, cat.GetComponent<AudioSource>().pitch);
    }

    [Fact]
    public void RandomizeDrawsALookOnStartAndFromTheMenu()
    {
        CatCustomizer cat = scene.npc.GetComponent<CatCustomizer>();
        Step();
        AssertDrawnLook(cat, scene.settings);
        // The customizer must have given the body a material other than scene.bodyMaterial.
        Assert.NotSame(scene.bodyMaterial, cat.body.sharedMaterial);

        float mouthClose = cat.mouthClose;
        Menu(cat, "Randomize");
        // With the seed fixed, a redraw that left mouthClose unchanged would mean the menu drew
        // nothing new.
        Assert.NotEqual(mouthClose, cat.mouthClose);
        AssertDrawnLook(cat, scene.settings);
        // BODY_MOUTH_CLOSE is checked here because AssertDrawnLook does not cover it.
        Assert.Equal(cat.mouthClose * 100, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_CLOSE));
    }

    [Fact]
    public void ApplyBlendShapesSetsWeightsOpposingShapesAndScale()
    {
        CatCustomizer cat = scene.npc.GetComponent<CatCustomizer>();
        // Randomize is off so the hand-set values below are the ones applied on the first frame.
        cat.shouldRandomizeOnStart = false;
        cat.shouldApplyOnStart = true;
        cat.gender = 0.3f;
        cat.earSize = 0.75f;
        cat.mouthHappySad = 0.25f;
        cat.eyeSize = 0.75f;
        cat.eyeCloseness = 0.4f;
        cat.scale = 0.8f;
        Step();
        // 0.3f times 100 is not exactly 30 in float, hence the three-digit precision; eyeCloseness
        // 0.4 below is checked the same way.
        Assert.Equal(30, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_FEMALE), 3);
        // Opposing shapes are driven from 0.5. earSize 0.75 puts 50 on the larger shape and 0 on
        // the smaller, and 0.25 later does the reverse, so a shape weighs (distance from 0.5) *
        // 200 on its own side. mouthHappySad and eyeSize follow the same rule, with 0.25 giving a
        // 50 frown.
        Assert.Equal(50, cat.body.GetBlendShapeWeight(CatCustomizer.EARS_LARGER));
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.EARS_SMALLER));
        Assert.Equal(50, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_FROWN));
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_SMILE));
        Assert.Equal(50, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_LARGER));
        Assert.Equal(0, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_SMALLER));
        Assert.Equal(40, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_CLOSER), 3);
        Assert.Equal(0.8f, cat.transform.localScale.x);
        // Nothing was drawn with Randomize off, and the body colour is expected to be white.
        Assert.Equal(Color.white, cat.body.sharedMaterial.color);

        cat.earSize = 0.25f;
        cat.mouthHappySad = 0.75f;
        cat.eyeSize = 0.25f;
        cat.scale = 1.1f;
        // The menu item applies at once; no frame is stepped before the checks.
        Menu(cat, "Apply Blend Shapes");
        Assert.Equal(50, cat.body.GetBlendShapeWeight(CatCustomizer.EARS_SMALLER));
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.EARS_LARGER));
        Assert.Equal(50, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_SMILE));
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_MOUTH_FROWN));
        Assert.Equal(50, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_SMALLER));
        Assert.Equal(0, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_LARGER));
        Assert.Equal(1.1f, cat.transform.localScale.y);
    }

    [Fact]
    public void ApplyMaterialColorsSharesLidAndIrisWithTheClosedEye()
    {
        CatCustomizer cat = player.GetComponent<CatCustomizer>();
        Step();
        cat.eyeLidColor = new Color(1, 0, 0);
        cat.eyeColor = new Color(0, 1, 0);
        Menu(cat, "Apply Material Colors");
        Material open = cat.blinker.openMaterial;
        Material closed = cat.blinker.closedMaterial;
        // Open and closed eyes are distinct materials, yet both carry the lid colour in _Tint1b
        // and the iris colour in _Tint1r; only their textures differ.
        Assert.NotSame(open, closed);
        foreach (Material eye in new[] { open, closed })
        {
            Assert.Equal(cat.eyeLidColor, eye.GetColor("_Tint1b"));
            Assert.Equal(cat.eyeColor, eye.GetColor("_Tint1r"));
        }
        Assert.Same(cat.eyeDiffuseTexture, open.GetTexture("_Tex1"));
        Assert.Same(scene.settings.blinkEye.diffuse, closed.GetTexture("_Tex1"));
        Assert.Same(scene.settings.blinkEye.normal, closed.GetTexture("_Bump1"));
    }

    [Fact]
    public void ResetGoesBackToNeutral()
    {
        CatCustomizer cat = scene.npc.GetComponent<CatCustomizer>();
        Step();
        cat.eyeCloseness = 0.6f;
        cat.eyeHigher = 0.6f;
        Menu(cat, "Reset");
        // Neutral is 0 for most sliders, 0.5 for earSize and eyeSize, where both opposing shapes
        // weigh 0 as checked below, and 1 for pitch.
        Assert.Equal(new[] { 0, 0, 0, 0.5f, 0, 0, 0.5f, 1 },
            new[] { cat.gender, cat.obesity, cat.noseSize, cat.earSize, cat.eyeCloseness, cat.eyeHigher, cat.eyeSize, cat.pitch });
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.BODY_FEMALE));
        Assert.Equal(0, cat.body.GetBlendShapeWeight(CatCustomizer.EARS_SMALLER));
        Assert.Equal(0, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_CLOSER));
        Assert.Equal(0, cat.eyes.GetBlendShapeWeight(CatCustomizer.EYES_SMALLER));
        Assert.Equal(Color.white, cat.baseColor);
        Assert.Equal(Color.white, cat.body.sharedMaterial.color);
    }

    [Fact]
    public void BlinkShowsTheClosedEyeBriefly()
    {
        CatCustomizer cat = player.GetComponent<CatCustomizer>();
        Step();
        Assert.Same(cat.blinker.openMaterial, cat.eyes.sharedMaterial);
        // Waits up to 7 * 60 = 420 frames, seven seconds, for the first blink.
        Assert.True(StepUntil(() => cat.eyes.sharedMaterial == cat.blinker.closedMaterial, 7 * 60));
        // The eye is closed on the first frame seen and three frames after, and open again within
        // ten more, so a blink lasts 4 to 13 frames, about 0.07 to 0.22 s.
        Step(3);
        Assert.Same(cat.blinker.closedMaterial, cat.eyes.sharedMaterial);
        Step(10);
        Assert.Same(cat.blinker.openMaterial, cat.eyes.sharedMaterial);
    }

    [Fact]
    public void ParadeReRandomizesFromTheFirstFrameEachInterval()
    {
        CatCustomizer cat = scene.parade.catCustomizers[1];
        // With the cat's own start-up draw off, any new look must come from the parade.
        cat.shouldRandomizeOnStart = false;
        Step();
        float mouthClose = cat.mouthClose;
        // The parade draws on its first frame, so mouthClose has already moved off 0.75.
        Assert.NotEqual(0.75f, mouthClose);
        Step(14);
        Assert.Equal(mouthClose, cat.mouthClose);
        // Unchanged through frame 15 but redrawn by frame 18, so the parade's interval is 15 to 17
        // frames, about a quarter second.
        Step(3);
        Assert.NotEqual(mouthClose, cat.mouthClose);
        // The redraw reaches the material too, not only the fields.
        Assert.Equal(cat.baseColor, cat.body.sharedMaterial.color);
    }

    [Fact]
    public void ClickedSeatInRangeSitsTheCatAndJumpStandsIt()
    {
        Seat seat = scene.seat;
        Step();
        // Scale 0.8 sets the seat raise checked below: (1 - 0.8) * 0.25 = 0.05, the formula the
        // next test spells out.
        player.transform.localScale = Vector3.one * 0.8f;
        // One unit in front of the seat, so the click seats the cat without walking.
        player.transform.position = seat.transform.position + new Vector3(0, 0, -1);
        Click(seat.transform.position);
        Assert.True(emoter.sitting);
        Assert.True(rb.isKinematic);
        Assert.Same(player.transform, seat.sitter);
        Assert.False(movement.acceptsPlayerInput);
        Assert.True(emoter.animator.GetBool("sitting"));

        Step(29);
        // 29 frames into the sit, the cat's height lies between 0.05 and 0.5.
        Assert.InRange(player.transform.position.y, 0.05f, 0.5f);
        Press("Jump");
        // A Jump 30 frames into the sit leaves the cat sitting; the Jump 30 frames later stands
        // it.
        Assert.True(emoter.sitting);
        Step(30);
        // The cat rests at the sitting waypoint, raised 0.05 for its 0.8 scale and facing the
        // waypoint's forward.
        AssertNear(seat.sittingWP.position + new Vector3(0, 0.05f, 0), player.transform.position);
        AssertNear(seat.sittingWP.forward, player.transform.forward);

        Press("Jump");
        Assert.False(emoter.sitting);
        Step(61);
        // 61 frames after standing, the cat is at the standing waypoint, the seat is free, and
        // physics and player input are back.
        AssertNear(seat.standingWP.position, player.transform.position);
        Assert.Null(seat.sitter);
        Assert.False(rb.isKinematic);
        Assert.True(movement.acceptsPlayerInput);

        // Fire1 held over the seat stands the cat and does not seat it again.
        Click(seat.transform.position);
        // The click just above seats the cat again; after 60 frames, Fire1 held for 70 frames must
        // stand it and not seat it a second time.
        Step(60);
        InputDevice.buttonsHeld.Add("Fire1");
        Step(70);
        Assert.False(emoter.sitting);
        Assert.Null(seat.sitter);
    }

    [Fact]
    public void CatSetSittingBeforeStartSitsAtOnceAndHoldsTheSeat()
    {
        Seat seat = scene.seat;
        Emoter npc = scene.npc.GetComponent<Emoter>();
        // Set before the first Step, so the cat's start-up code finds it already sitting with a
        // target.
        npc.sitting = true;
        npc.target = seat.transform;
        Step();
        // The raise grows as the cat shrinks, (1 - scale y) * 0.25: 0.05 for scale 0.8 and 0 for
        // scale 1.
        float raise = (1 - scene.npc.transform.localScale.y) * 0.25f;
        AssertNear(seat.sittingWP.position + new Vector3(0, raise, 0), scene.npc.transform.position);
        Assert.Same(scene.npc.transform, seat.sitter);

        // A taken seat seats nobody.
        player.transform.position = seat.transform.position + new Vector3(0, 0, -1);
        Click(seat.transform.position);
        Assert.False(emoter.sitting);
        Assert.Same(scene.npc.transform, seat.sitter);
    }

    [Fact]
    public void TalkingMovesTheMouthSmoothly()
    {
        SkinnedMeshRenderer body = player.GetComponent<SkinnedMeshRenderer>();
        emoter.talking = true;
        Step();
        float last = body.GetBlendShapeWeight(0);
        float min = last;
        float max = last;
        for (int i = 0; i < 120; i++)
        {
            Step();
            float weight = body.GetBlendShapeWeight(0);
            Assert.InRange(weight, 0, 100);
            // The per-frame change is capped at 17 weight units (about 1020 a second) to catch
            // jumps, while the range over 120 frames must exceed 20 to show the mouth really
            // moves.
            Assert.True(Mathf.Abs(weight - last) <= 17, $"mouth jumped from {last} to {weight}");
            last = weight;
            min = Math.Min(min, weight);
            max = Math.Max(max, weight);
        }
        Assert.True(max - min > 20);

        emoter.talking = false;
        Step();
        // One frame after talking stops, the weight is back at exactly 100.
        Assert.Equal(100, body.GetBlendShapeWeight(0));
    }

    [Fact]
    public void LookAtSetsAndClearsTheAnimatorsHeadLook()
    {
        Animator animator = emoter.animator;
        Step();
        emoter.SetAnimatorLookAt(new Vector3(1, 2, 3));
        Assert.Equal(new Vector3(1, 2, 3), animator.lookAtPosition);
        // The order is weight, body, head, eyes, clamp; the clamp of 0 differs from
        // SetLookAtWeight's default of 0.5, so the emoter must pass it.
        Assert.Equal(new[] { 1f, 0, 1, 0, 0 }, animator.lookAtWeights);
        // The stub's layers start at weight 1, so these zeros show the emoter set layer 2 on
        // look-at and layer 1 on clear.
        Assert.Equal(0, animator.GetLayerWeight(2));

        emoter.ClearAnimatorLookAt();
        Assert.Equal(0, animator.lookAtWeights[0]);
        Assert.Equal(0, animator.GetLayerWeight(1));
    }

    [Fact]
    public void HourglassFillSpansTheValueAroundTheCentre()
    {
        scene.hourglass.value = 0.4f;
        Step();
        // The fill is centred on 0.5 with a width equal to value: 0.5 - 0.4 / 2 = 0.3 and 0.5 +
        // 0.4 / 2 = 0.7, over the full height.
        Assert.Equal(0.3f, scene.hourglass.fill.anchorMin.x, 5);
        Assert.Equal(0.7f, scene.hourglass.fill.anchorMax.x, 5);
        Assert.Equal(0, scene.hourglass.fill.anchorMin.y);
        Assert.Equal(1, scene.hourglass.fill.anchorMax.y);
    }

    [Fact]
    public void KeysWalkCameraRelativeWithRampedSpeedAndJump()
    {
        // The camera looks along +x, so Vertical walks +x.
        scene.camera.transform.rotation = Quaternion.Euler(35, 90, 0);
        movement.canJump = true;
        Step();
        InputDevice.axes["Vertical"] = 1;
        Step();
        // After one frame, the speed is one frame's acceleration along +x.
        AssertNear(new Vector3(movement.acceleration * frameTime, 0, 0), rb.velocity);
        Assert.True(player.transform.forward.x > 0.1f);
        Step(11);
        // After 12 frames, the speed is capped at 2, so acceleration * 12 / 60 reaches 2, meaning
        // acceleration is about 10 or more.
        AssertNear(new Vector3(2, 0, 0), rb.velocity);
        Step(30);
        // By frame 42, the cat has turned to face +x.
        AssertNear(Vector3.right, player.transform.forward);

        InputDevice.axes["Vertical"] = 0;
        Step();
        AssertNear(new Vector3(2 - movement.deceleration * frameTime, 0, 0), rb.velocity);
        Step(5);
        // The cat stops within six frames of release, so deceleration * 6 / 60 reaches 2, about 20
        // or more.
        AssertNear(Vector3.zero, rb.velocity);

        // Jump is never released, so the later checks show a held button jumping again after a
        // delay: vertical speed is 0 ten frames after it is cleared and jumpSpeed three frames
        // later.
        InputDevice.buttonsHeld.Add("Jump");
        Step();
        Assert.Equal(movement.jumpSpeed, rb.velocity.y);
        rb.velocity = Vector3.zero;
        Step(10);
        Assert.Equal(0, rb.velocity.y);
        Step(3);
        Assert.Equal(movement.jumpSpeed, rb.velocity.y);
    }

    [Fact]
    public void ClickOnGroundWalksThereAndKeysCancelIt()
    {
        Step();
        Vector3 point = new Vector3(1, 0, 2);
        Click(point);
        AssertNear(point, movement.navDestination);
        Assert.False(movement.manualMode);
        Assert.True(scene.footsteps.activeSelf);
        // The click puts a footsteps marker 0.02 above the clicked ground point.
        AssertNear(point + new Vector3(0, 0.02f, 0), scene.footsteps.transform.position);

        // manualMode turning true marks arrival within five seconds, and the cat must stop within
        // 0.1 horizontally.
        Assert.True(StepUntil(() => movement.manualMode, 300));
        Assert.True(Flat(point, player.transform.position) <= 0.1f);
        Step(10);
        AssertNear(Vector3.zero, rb.velocity);
        Assert.False(scene.footsteps.activeSelf);

        Click(new Vector3(-2, 0, 1));
        Step(10);
        Assert.False(movement.manualMode);
        InputDevice.axes["Horizontal"] = 1;
        Step();
        Assert.True(movement.manualMode);
        // A key press ends the walk and moves navDestination to about where the cat stands.
        AssertNear(player.transform.position, movement.navDestination, 0.05f);

        // A click above the horizon has no ground point and leaves the cat where it is.
        InputDevice.axes["Horizontal"] = 0;
        // Identity rotation looks level along +z, so a point one unit up and five ahead of the
        // camera lies above the horizon, and the cat stays in manual mode.
        scene.camera.transform.rotation = Quaternion.identity;
        Click(scene.camera.transform.position + new Vector3(0, 1, 5));
        Assert.True(movement.manualMode);
    }

    [Fact]
    public void ClickedSeatOutOfRangeIsWalkedToAndUsed()
    {
        Seat seat = scene.seat;
        Step();
        // A disabled Interactable is only a ground point.
        seat.enabled = false;
        Click(seat.transform.position);
        Assert.True(StepUntil(() => movement.manualMode, 300));
        Assert.False(emoter.sitting);
        // With the seat disabled, the cat walks toward the clicked point, stops within
        // interactionRange of it and does not sit.
        Assert.True(Flat(seat.transform.position, player.transform.position) < seat.interactionRange);

        seat.enabled = true;
        player.transform.position = Vector3.zero;
        Click(seat.transform.position);
        // From the origin the seat is out of range, so the click starts a walk rather than sitting
        // at once.
        Assert.False(emoter.sitting);
        Assert.True(StepUntil(() => emoter.sitting, 300));
        // The seat is used once the distance to the walk destination falls to interactionRange, so
        // the cat halts within 0.1 inside that range instead of walking all the way.
        Assert.InRange(Flat(movement.navDestination, player.transform.position), seat.interactionRange - 0.1f, seat.interactionRange);
        Assert.Same(player.transform, seat.sitter);
    }

    [Fact]
    public void HoverShowsTheSeatMessage()
    {
        HoverMessage hover = scene.seat.GetComponent<HoverMessage>();
        Step();
        PointAt(scene.seat.transform.position);
        Step();
        // Hovering the seat shows the message; pressing hides it, releasing shows it again, and
        // pointing at empty ground hides it.
        Assert.True(hover.message.activeSelf);
        // The press and release reach the message in the physics step after their frame.
        InputDevice.buttonsHeld.Add("Fire1");
        Step(2);
        Assert.False(hover.message.activeSelf);
        InputDevice.buttonsHeld.Remove("Fire1");
        Step(2);
        Assert.True(hover.message.activeSelf);
        PointAt(new Vector3(-2, 0, 0));
        Step();
        Assert.False(hover.message.activeSelf);

        // A disabled HoverMessage does not show, even with the mouse on the seat.
        hover.enabled = false;
        PointAt(scene.seat.transform.position);
        Step();
        Assert.False(hover.message.activeSelf);

        // At three frames a physics step, a press and a release in frames without one still
        // reach the message.
        hover.enabled = true;
        Step();
        InputDevice.buttonsHeld.Add("Fire1");
        for (int i = 0; i < 3; i++)
        {
            // Each short frame lasts 1/180 s; three of them make one frameTime.
            EngineLoop.Step(frameTime / 3);
        }
        Assert.False(hover.message.activeSelf);
        InputDevice.buttonsHeld.Remove("Fire1");
        for (int i = 0; i < 3; i++)
        {
            EngineLoop.Step(frameTime / 3);
        }
        Assert.True(hover.message.activeSelf);
    }

    [Fact]
    public void DialogueStopsTheCatDropsHoverAndKeepsItSeated()
    {
        HoverMessage hover = scene.seat.GetComponent<HoverMessage>();
        Step();
        Click(scene.seat.transform.position);
        Step(10);
        Assert.True(hover.message.activeSelf);
        Assert.False(movement.manualMode);

        // Within 10 frames of entering dialogue, the walk is dropped, the hover cleared and the
        // cat stopped.
        Globals.inDialogue = true;
        Step(10);
        Assert.True(movement.manualMode);
        Assert.False(hover.message.activeSelf);
        Assert.Null(movement.lastHoverMessage);
        AssertNear(Vector3.zero, rb.velocity);
        Vector3 stopped = player.transform.position;
        // Keys are ignored in dialogue, so the cat stays where it stopped.
        InputDevice.axes["Vertical"] = 1;
        Step(5);
        AssertNear(stopped, player.transform.position);
        InputDevice.axes["Vertical"] = 0;

        // Scripted sitting still works in dialogue; 70 frames pass before the Jump.
        emoter.SetTarget(scene.seat.transform);
        emoter.Sit();
        Step(70);
        Press("Jump");
        // Jump does nothing while inDialogue is set, and stands the cat once it is cleared.
        Assert.True(emoter.sitting);
        Globals.inDialogue = false;
        Press("Jump");
        Assert.False(emoter.sitting);
    }

    [Fact]
    public void ScriptedMovementFollowsWaypointsUsesSeatsJumpsAndGatesKeys()
    {
        // ForceJump sets the vertical speed at once, before any frame is stepped.
        movement.ForceJump();
        Assert.Equal(movement.jumpSpeed, rb.velocity.y);
        rb.velocity = Vector3.zero;
        Step();

        MovementController npc = scene.npc.GetComponent<MovementController>();
        Transform waypoint = new GameObject("Waypoint").transform;
        waypoint.position = new Vector3(-3, 0, 2);
        npc.GotoTarget(waypoint);
        Assert.True(StepUntil(() => Flat(waypoint.position, scene.npc.transform.position) <= 0.1f, 300));
        // Moving the waypoint after arrival makes the npc walk again, so the target is tracked as
        // it moves.
        waypoint.position = new Vector3(-1, 0, 3);
        Assert.True(StepUntil(() => Flat(waypoint.position, scene.npc.transform.position) <= 0.1f, 300));
        // Following a target keeps the npc out of manual mode.
        Assert.False(npc.manualMode);

        npc.GotoAndInteract(scene.seat);
        Assert.True(StepUntil(() => scene.npc.GetComponent<Emoter>().sitting, 300));
        Assert.Same(scene.npc.transform, scene.seat.sitter);

        movement.SetAcceptsPlayerInput(false);
        InputDevice.axes["Vertical"] = 1;
        Step(5);
        // With player input off, held keys leave the player still; one frame after input is back
        // on, Vertical moves it along +z.
        AssertNear(Vector3.zero, rb.velocity);
        movement.SetAcceptsPlayerInput(true);
        Step();
        Assert.True(rb.velocity.z > 0);
    }

    [Fact]
    public void GroundCheckAndLayerEightCollisionsSetGround()
    {
        movement.forceGrounded = false;
        Step();
        // With forceGrounded false the ground check runs: on the ground the cat is grounded with
        // the ground as lastGround, and two units up it is not.
        Assert.True(movement.grounded);
        Assert.Same(scene.ground.transform, movement.lastGround);
        Assert.True(emoter.animator.GetBool("grounded"));
        player.transform.position = new Vector3(0, 2, 0);
        Step();
        Assert.False(movement.grounded);
        Assert.False(emoter.animator.GetBool("grounded"));

        // With the ground check off, only a touched collider on layer 8 sets lastGround.
        movement.forceGrounded = true;
        movement.lastGround = null;
        player.transform.position = Vector3.zero;
        // Ground moved off its layer is not counted when touched.
        scene.ground.layer = 0;
        Step();
        Assert.Null(movement.lastGround);
        scene.ground.layer = CatScene.groundLayer;
        Step();
        Assert.Same(scene.ground.transform, movement.lastGround);
    }

    [Fact]
    public void EyelidsFollowThePatternUnlessTheBaseIsLight()
    {
        CatCustomizer cat = scene.npc.GetComponent<CatCustomizer>();
        Step();
        FurPattern pattern = scene.settings.furPatterns[0];
        scene.settings.furPatterns = new[] { pattern };
        pattern.eyelidColor = FurPattern.MatchColor.green;
        // Each Ramp here has equal ends, which fixes the drawn base and green colours.
        pattern.baseColor = CatScene.Ramp(new Color(0.2f, 0.2f, 0.2f), new Color(0.2f, 0.2f, 0.2f));
        pattern.green = CatScene.Ramp(new Color(0.1f, 0.4f, 0.1f), new Color(0.1f, 0.4f, 0.1f));
        Menu(cat, "Randomize");
        // With a dark base, the lids take the pattern's green colour with alpha 1, and the
        // whiskers are white.
        Assert.Equal(new Color(0.1f, 0.4f, 0.1f, 1), cat.eyeLidColor);
        Assert.Equal(Color.white, cat.whiskerColor);

        pattern.baseColor = CatScene.Ramp(new Color(0.8f, 0.8f, 0.6f), new Color(0.8f, 0.8f, 0.6f));
        Menu(cat, "Randomize");
        // With a light base (grayscale 0.299 * 0.8 + 0.587 * 0.8 + 0.114 * 0.6 ≈ 0.78), the lids
        // are half the base colour, (0.4, 0.4, 0.3), and the whiskers black.
        Assert.Equal(new Color(0.4f, 0.4f, 0.3f, 1), cat.eyeLidColor);
        Assert.Equal(Color.black, cat.whiskerColor);
    }

    [Fact]
    public async Task NoseIsRedrawnUntilItStandsOffTheBaseAtMostSixteenTimes()
    {
        CatCustomizer cat = scene.npc.GetComponent<CatCustomizer>();
        Step();
        foreach (FurPattern pattern in scene.settings.furPatterns)
        {
            pattern.baseColor = CatScene.Ramp(Color.black, Color.black);
        }
        // Black bases and a black-to-white nose range: each of 20 draws must end with a nose
        // grayscale of 0.25 or more, so a nose that is too dark is drawn again.
        scene.settings.noseColorGradient = CatScene.Ramp(Color.black, Color.white);
        for (int i = 0; i < 20; i++)
        {
            Menu(cat, "Randomize");
            Assert.True(cat.noseColor.grayscale >= 0.25f, $"nose {cat.noseColor} too close to the base");
        }

        // A nose range fixed at grayscale 0.1 can never reach 0.25, so the redraw must give up.
        // Run on the thread pool with a five-second WaitAsync, an endless loop fails with a
        // TimeoutException instead of hanging.
        scene.settings.noseColorGradient = CatScene.Ramp(new Color(0.1f, 0.1f, 0.1f), new Color(0.1f, 0.1f, 0.1f));
        await Task.Run(() => Menu(cat, "Randomize")).WaitAsync(TimeSpan.FromSeconds(5));
        // After giving up, the nose keeps the last colour drawn.
        Assert.Equal(new Color(0.1f, 0.1f, 0.1f), cat.noseColor);
    }

    [Fact]
    public void KinematicBodyPausesNavWalking()
    {
        Step();
        Click(new Vector3(0, 0, 3));
        Step(5);
        // Making the body kinematic mid-walk freezes the cat within 0.0001 and hides the marker;
        // clearing the flag resumes the walk toward z = 3.
        rb.isKinematic = true;
        Vector3 paused = player.transform.position;
        Step(5);
        AssertNear(paused, player.transform.position, 0.0001f);
        Assert.False(scene.footsteps.activeSelf);
        rb.isKinematic = false;
        Step(5);
        Assert.True(player.transform.position.z > paused.z + 0.05f);
    }
}
