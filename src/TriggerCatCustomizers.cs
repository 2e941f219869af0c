/*
 * Calls Randomize on every listed CatCustomizer each time interval seconds pass, so all the cats
 * change looks together, four times a second by default.
 */
using UnityEngine;

public class TriggerCatCustomizers : MonoBehaviour
{
    public CatCustomizer[] catCustomizers;

    private float nextTime;

    public float interval = 0.25f;

    void Start()
    {
    }

    void Update()
    {
        if(Time.time > nextTime)
        {
            nextTime = Time.time + interval;

            for (int i = 0; i < catCustomizers.Length; i++)
            {
                catCustomizers[i].Randomize();
            }
        }
    }
}
