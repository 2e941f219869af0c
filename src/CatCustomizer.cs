/*
 * Drives one cat's look from a set of 0-to-1 parameters. Randomize draws those parameters, plus
 * colors and textures, from a CatTextureSettings asset. ApplyBlendShapes then writes the
 * parameters as blend-shape weights on the body and eye meshes. ApplyMaterialColors pushes the
 * colors and textures into the body material and into the Blinker's open and closed eye materials.
 * Start must run before any material push, because it gives the Blinker its open material and a
 * separate copy to use as the closed one.
 */
using UnityEngine;

public class CatCustomizer : MonoBehaviour
{
    // blend shape indices
    public const int BODY_MOUTH_CLOSE = 0;
    public const int BODY_MOUTH_SMALL = 1;
    public const int BODY_MOUTH_SMILE = 2;
    public const int BODY_MOUTH_FROWN = 3;
    public const int BODY_OBESITY = 4;
    public const int BODY_NOSE_BIGGER = 5;
    public const int BODY_FEMALE = 6;
    public const int EARS_SMALLER = 7;
    public const int EARS_LARGER = 8;
    /// <summary>
    /// Eye indices restart at 0 because they address the separate eyes mesh, not the body mesh.
    /// </summary>
    public const int EYES_CLOSER = 0;
    public const int EYES_HIGHER = 1;
    public const int EYES_SMALLER = 2;
    public const int EYES_LARGER = 3;

    public Blinker blinker;            // to access eyelids material

    // references to body skinned mesh renderer
    public SkinnedMeshRenderer body;
    public SkinnedMeshRenderer eyes;

    // parameters
    [Range(0, 1)]
    public float gender;        // from very male (0) to very female (1)
    [Range(0, 1)]
    public float obesity;       // 1 is lots of food
    [Range(0, 1)]
    public float noseSize;      // smaller is more aggressive
    [Range(0, 1)]
    public float earSize = 0.5f;        // larger ears are sheepish and cute
    [Range(0, 1)]
    public float eyeCloseness;      // closer is more aggressive and threatening
    [Range(0, 1)]
    public float eyeHigher;     // higher is more curious
    [Range(0, 1)]
    public float eyeSize = 0.5f;        // larger eyes are cute and sheepish
    [Range(0, 1)]
    public float mouthClose = 0.75f;       // a closed mouth is cuter
    [Range(0, 1)]
    public float mouthHappySad = 0.5f;     // more sad is more sheepish
    [Range(0, 1)]
    public float mouthSmall = 0.5f;     // smaller mouth is cuter


    // appearance
    public Texture2D eyeDiffuseTexture;
    public Texture2D eyeNormalTexture;
    public Texture2D furPatternTexture;
    public Color baseColor = Color.white;        // tints rgb texture
    public Color furColorR;   // tints rgb texture
    public Color furColorG;   // tints rgb texture
    public Color furColorB;   // tints rgb texture
    public Color eyeColor = Color.white;
    public Color eyeLidColor = Color.white;
    public Color noseColor = Color.black;
    public Color whiskerColor = Color.white;
    public Color earColor = Color.black;
    /// <summary>
    /// Randomize indexes furPatterns and eyes with Random.Range(0, Length), so both arrays must
    /// hold at least one entry.
    /// </summary>
    public CatTextureSettings textureSettings;

    // body scale
    public float scale = 1;
    /// <summary>
    /// Copied to the AudioSource pitch by Randomize when an AudioSource is present.
    /// </summary>
    public float pitch = 1;

    // options
    public bool shouldApplyOnStart;
    /// <summary>
    /// Takes precedence over shouldApplyOnStart; Randomize already applies both shapes and
    /// materials.
    /// </summary>
    public bool shouldRandomizeOnStart = true;

    void Start()
    {
        // Renderer.material hands back this renderer's own material instance, which becomes the
        // open-eye material. The closed one is an independent copy, so the two can carry different
        // eye textures.
        blinker.openMaterial = eyes.material;
        blinker.closedMaterial = Instantiate(eyes.material);

        if (shouldRandomizeOnStart)
        {
            Randomize();    // randomize after the eye materials are set
        }
        else if (shouldApplyOnStart)
        {
            ApplyBlendShapes();
            ApplyMaterialColors();
        }
    }

    void Update()
    {
    }

    [ContextMenu("Randomize")]
    public void Randomize()
    {
        // randomly set all the parameters
        gender = Mathf.Clamp01(Mathf.Lerp( -0.3f, 1.3f, Random.value ));
        // The minimum of two uniform draws skews toward thin cats, averaging about 1/3.
        obesity = Mathf.Min( Random.value, Random.value );
        // Half of all draws land below 0 and clamp to 0. A draw of 0.75 gives 0.5.
        noseSize = Mathf.Clamp01(Mathf.Lerp( -1, 1, Random.value ));
        // The product of two uniform draws averages 0.25, and about 85% fall below 0.5. Most cats
        // therefore get the EARS_SMALLER shape.
        earSize = Random.value * Random.value;
        mouthClose = Random.value;
        mouthHappySad = Random.value * Random.value;
        mouthSmall = Random.value;

        // randomize scale somewhere between min and max scale
        scale = (Random.Range(textureSettings.minScale, textureSettings.maxScale) 
            + Random.Range(textureSettings.minScale, textureSettings.maxScale))*0.5f;

        // Shapes and scale are applied here, before the color choices below.
        ApplyBlendShapes();

        // randomize appearance
        FurPattern furPattern = textureSettings.furPatterns[ Random.Range(0, textureSettings.furPatterns.Length) ];
        furPatternTexture = furPattern.diffuse;

        furColorR = furPattern.red.Evaluate(Random.value);
        // Each fur tint's alpha is replaced by an independent random value in 0..1, whatever the
        // gradient's own alpha was.
        furColorR.a = Mathf.Clamp01( Random.Range(0.0f, 1.0f) );
        furColorG = furPattern.green.Evaluate(Random.value);
        furColorG.a = Mathf.Clamp01( Random.Range(0.0f, 1.0f) );
        furColorB = furPattern.blue.Evaluate(Random.value);
        furColorB.a = Mathf.Clamp01( Random.Range(0.0f, 1.0f) );

        baseColor = furPattern.baseColor.Evaluate(Random.value);

        eyeColor = textureSettings.eyeColorGradient.Evaluate(Random.value);
        // The eyelids copy whichever tint the pattern names. The alpha is then forced to 1 so the
        // random tint alpha does not carry over.
        switch (furPattern.eyelidColor)
        {
            case FurPattern.MatchColor.baseColor:   eyeLidColor = baseColor;   break;
            case FurPattern.MatchColor.red:         eyeLidColor = furColorR;   break;
            case FurPattern.MatchColor.green:       eyeLidColor = furColorG;   break;
            case FurPattern.MatchColor.blue:        eyeLidColor = furColorB;   break;
        }
        eyeLidColor.a = 1.0f;

        earColor = textureSettings.earColorGradient.Evaluate(Random.value);
        // A light base (grayscale above 0.5) overrides the switch above: the eyelid is darkened
        // halfway toward black and the whiskers turn black. A dark base gets white whiskers
        // instead.
        if (baseColor.grayscale > 0.5)
        {
            eyeLidColor = Color.Lerp(baseColor, Color.black, 0.5f);
            whiskerColor = Color.black;
        }
        else
        {
            whiskerColor = Color.white;
        }

        // The nose color is redrawn up to 16 more times until its grayscale differs from the base
        // by at least 0.25; if none succeeds, the last draw stays. For example, a base grayscale
        // of 0.8 needs a nose of 0.55 or darker.
        int attempts = 0;
        noseColor = textureSettings.noseColorGradient.Evaluate(Random.value);
        while(attempts < 16 && Mathf.Abs(noseColor.grayscale - baseColor.grayscale) < 0.25f)
        {
            noseColor = textureSettings.noseColorGradient.Evaluate(Random.value);
            attempts++;
        }

        DiffuseNormalPair eye = textureSettings.eyes[ Random.Range(0, textureSettings.eyes.Length) ];
        eyeDiffuseTexture = eye.diffuse;
        eyeNormalTexture = eye.normal;

        // Needs the Blinker materials that Start assigns before it calls Randomize.
        ApplyMaterialColors();


        // Pitch runs from 0.75 to 1.5 following gender, with ±0.2 jitter. Mathf.Lerp clamps its t,
        // so gender 1 plus 0.1 jitter still gives 1.5; gender 0.5 with no jitter gives 1.125.
        pitch = Mathf.Lerp(0.75f, 1.5f, gender + Random.Range(-0.2f, 0.2f) );
        AudioSource audioSource = GetComponent<AudioSource>();
        if(audioSource != null)
        {
            audioSource.pitch = pitch;
        }
    }

    [ContextMenu("Apply Blend Shapes")]
    public void ApplyBlendShapes()
    {
        // Weights run 0..100, so gender 0.4 writes 40.
        body.SetBlendShapeWeight(BODY_FEMALE, gender * 100);
        body.SetBlendShapeWeight(BODY_OBESITY, obesity * 100);
        body.SetBlendShapeWeight(BODY_NOSE_BIGGER, noseSize * 100);
        body.SetBlendShapeWeight(BODY_MOUTH_CLOSE, mouthClose * 100);
        body.SetBlendShapeWeight(BODY_MOUTH_SMALL, mouthSmall * 100);

        // For example, earSize 0.8 writes EARS_LARGER 60 and earSize 0.2 writes EARS_SMALLER 60.
        // The opposite shape is set to 0 so an earlier weight does not linger.
        if (earSize >= 0.5f)
        {
            body.SetBlendShapeWeight(EARS_LARGER, (earSize - 0.5f) * 200);
            body.SetBlendShapeWeight(EARS_SMALLER, 0);
        }
        else
        {
            body.SetBlendShapeWeight(EARS_SMALLER, (0.5f - earSize) * 200);
            body.SetBlendShapeWeight(EARS_LARGER, 0);
        }

        // Same split as the ears: 0.5 is neutral, 1 is a full smile, 0 a full frown.
        if (mouthHappySad >= 0.5f)
        {
            body.SetBlendShapeWeight(BODY_MOUTH_SMILE, (mouthHappySad - 0.5f) * 200);
            body.SetBlendShapeWeight(BODY_MOUTH_FROWN, 0);
        }
        else
        {
            body.SetBlendShapeWeight(BODY_MOUTH_FROWN, (0.5f - mouthHappySad) * 200);
            body.SetBlendShapeWeight(BODY_MOUTH_SMILE, 0);
        }


        // These indices address the eyes mesh, not the body.
        eyes.SetBlendShapeWeight(EYES_CLOSER, eyeCloseness * 100);
        eyes.SetBlendShapeWeight(EYES_HIGHER, eyeHigher * 100);

        if (eyeSize >= 0.5f)
        {
            eyes.SetBlendShapeWeight(EYES_LARGER, (eyeSize - 0.5f) * 200);
            eyes.SetBlendShapeWeight(EYES_SMALLER, 0);
        }
        else
        {
            eyes.SetBlendShapeWeight(EYES_SMALLER, (0.5f - eyeSize) * 200);
            eyes.SetBlendShapeWeight(EYES_LARGER, 0);
        }

        // Scale is applied here, so Reset and the context-menu call also rescale the cat.
        transform.localScale = Vector3.one * scale;
    }

    [ContextMenu("Apply Material Colors")]
    public void ApplyMaterialColors()
    {
        // The shader property names must match the body material's shader. SetColor and SetTexture
        // on a name the shader lacks have no visible effect.
        Material condensedMaterial = body.material;
        condensedMaterial.color = baseColor;
        condensedMaterial.SetColor("_Tint3r", noseColor);
        condensedMaterial.SetColor("_Tint3g", whiskerColor);
        condensedMaterial.SetColor("_Tint3b", earColor);
        condensedMaterial.SetTexture("_Tex1", furPatternTexture);
        condensedMaterial.SetColor("_Tint1r", furColorR);
        condensedMaterial.SetColor("_Tint1g", furColorG);
        condensedMaterial.SetColor("_Tint1b", furColorB);

        // Both eye materials get the same lid and eye tints. Only their textures differ: open uses
        // the randomly chosen pair, closed uses the settings' blinkEye pair.
        Material eyeOpenMaterial = blinker.openMaterial;
        eyeOpenMaterial.SetColor("_Tint1b", eyeLidColor);
        eyeOpenMaterial.SetColor("_Tint1r", eyeColor);
        eyeOpenMaterial.SetTexture("_Tex1", eyeDiffuseTexture);
        eyeOpenMaterial.SetTexture("_Bump1", eyeNormalTexture);

        Material eyeClosedMaterial = blinker.closedMaterial;
        eyeClosedMaterial.SetColor("_Tint1b", eyeLidColor);
        eyeClosedMaterial.SetColor("_Tint1r", eyeColor);
        eyeClosedMaterial.SetTexture("_Tex1", textureSettings.blinkEye.diffuse);
        eyeClosedMaterial.SetTexture("_Bump1", textureSettings.blinkEye.normal);
    }

    [ContextMenu("Reset")]
    public void Reset()
    {
        // Only these shape parameters, pitch and baseColor return to defaults; the mouth values,
        // scale and other colors keep their current values before being reapplied. Unity also
        // calls a method named Reset when the component is reset in the editor.
        gender = 0;
        obesity = 0;
        noseSize = 0;
        earSize = 0.5f;
        eyeCloseness = 0;
        eyeHigher = 0;
        eyeSize = 0.5f;
        pitch = 1;
        ApplyBlendShapes();
        baseColor = Color.white;
        ApplyMaterialColors();
    }
}
