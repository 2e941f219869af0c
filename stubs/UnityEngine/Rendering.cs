// Stand-in for the Unity engine: colours, gradients, materials, textures and the renderer,
// animator and audio state that src/ sets, kept so that it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0) };
        GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0) };

        // Keys are in time order.
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Linear between keys, held past the first and last.
        public Color Evaluate(float time)
        {
            int c = 1;
            while (c < colorKeys.Length - 1 && colorKeys[c].time < time)
            {
                c++;
            }
            int a = 1;
            while (a < alphaKeys.Length - 1 && alphaKeys[a].time < time)
            {
                a++;
            }
            Color color = colorKeys[0].color;
            if (colorKeys.Length > 1)
            {
                color = Color.Lerp(colorKeys[c - 1].color, colorKeys[c].color, Mathf.InverseLerp(colorKeys[c - 1].time, colorKeys[c].time, time));
            }
            color.a = alphaKeys[0].alpha;
            if (alphaKeys.Length > 1)
            {
                color.a = Mathf.Lerp(alphaKeys[a - 1].alpha, alphaKeys[a].alpha, Mathf.InverseLerp(alphaKeys[a - 1].time, alphaKeys[a].time, time));
            }
            return color;
        }
    }

    // A blank placeholder with a size.
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public class SkinnedMeshRenderer : Component
    {
        readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();
        Material ownMaterial;

        public Material sharedMaterial;

        // The first read gives this renderer its own copy of sharedMaterial; later reads give the same copy.
        public Material material
        {
            get
            {
                if (ownMaterial != sharedMaterial)
                {
                    // The copy keeps the source's name as it is; Unity's instanced material
                    // instead gets " (Instance)" appended to its name.
                    ownMaterial = new Material(sharedMaterial);
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
            set
            {
                ownMaterial = value;
                sharedMaterial = value;
            }
        }

        public void SetBlendShapeWeight(int index, float value) => blendShapeWeights[index] = value;
        public float GetBlendShapeWeight(int index) => blendShapeWeights.TryGetValue(index, out float w) ? w : 0;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public Vector3 lookAtPosition { get; private set; }
        // weight, body, head, eyes and clamp, as last set.
        public float[] lookAtWeights { get; private set; } = new float[5];

        // One id per name, starting at 1.
        public static int StringToHash(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                // Ids here come from one static table in first-seen order, so a name's id depends
                // on which names were hashed before it, across all animators; Unity's StringToHash
                // instead hashes the text, giving a fixed id per name.
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out bool b) && b;

        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;

        public void SetLookAtWeight(float weight, float bodyWeight = 0, float headWeight = 1, float eyesWeight = 0, float clampWeight = 0.5f)
        {
            lookAtWeights = new[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
        }

        // Layers start at full weight.
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public float GetLayerWeight(int layer) => layerWeights.TryGetValue(layer, out float w) ? w : 1;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
    }
}
