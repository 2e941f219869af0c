/*
 * Holds the pools that CatCustomizer.Randomize draws from: color gradients, eye texture pairs plus
 * a separate blink pair, fur patterns and a scale range. It is stored as an asset that the Create
 * menu can make.
 */
using UnityEngine;

[CreateAssetMenu]
public class CatTextureSettings : ScriptableObject
{
    // appearance settings
    public Gradient baseColorGradient;
    public Gradient eyeColorGradient;
    public Gradient noseColorGradient;
    public Gradient earColorGradient;

    public DiffuseNormalPair[] eyes;
    public DiffuseNormalPair blinkEye;
    public FurPattern[] furPatterns;

    public float minScale = 0.8f;
    public float maxScale = 1.2f;
}

[System.Serializable]
public class DiffuseNormalPair
{
    public Texture2D diffuse;
    public Texture2D normal;
}

[System.Serializable]
public class FurPattern
{
    public string title;
    public Gradient baseColor;
    public Texture2D diffuse;
    public Gradient red;
    public Gradient green;
    public Gradient blue;

    /// <summary>
    /// Chooses which of the pattern's rolled tints the eyelids copy, before the light-fur override
    /// in Randomize.
    /// </summary>
    public MatchColor eyelidColor = MatchColor.baseColor;

    public enum MatchColor { baseColor, red, green, blue }
}
