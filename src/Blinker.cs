using UnityEngine;

/// <summary>
/// Blinks the eyes: every few seconds the renderer shows closedMaterial for blinkDuration, then
/// openMaterial again. CatCustomizer sets both materials; until then it does nothing.
/// </summary>
public class Blinker : MonoBehaviour
{
    public Material openMaterial;
    public Material closedMaterial;
    public float minInterval = 2;
    public float maxInterval = 6;
    public float blinkDuration = 0.15f;

    private SkinnedMeshRenderer eyesRenderer;
    private float nextBlinkTime;
    private bool closed;

    void Start()
    {
        eyesRenderer = GetComponent<SkinnedMeshRenderer>();
        nextBlinkTime = Time.time + Random.Range(minInterval, maxInterval);
    }

    void Update()
    {
        if (openMaterial == null || closedMaterial == null)
        {
            return;
        }

        if (!closed && Time.time >= nextBlinkTime)
        {
            closed = true;
            eyesRenderer.material = closedMaterial;
        }
        else if (closed && Time.time >= nextBlinkTime + blinkDuration)
        {
            closed = false;
            eyesRenderer.material = openMaterial;
            nextBlinkTime = Time.time + Random.Range(minInterval, maxInterval);
        }
    }
}
