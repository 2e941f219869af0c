using System;
using UnityEngine;

/// <summary>
/// Builds the scene and steps it at 60 frames a second for five seconds, printing a line a second.
/// </summary>
public static class Program
{
    public static void Main()
    {
        CatScene scene = CatScene.Build();
        for (int frame = 1; frame <= 5 * 60; frame++)
        {
            EngineLoop.Step(1f / 60);
            if (frame % 60 == 0)
            {
                Emoter player = scene.player.GetComponent<Emoter>();
                Console.WriteLine($"{Time.time:F0}s player at {scene.player.transform.position} sitting {player.sitting}, "
                    + $"base {player.GetComponent<CatCustomizer>().baseColor}, pitch {player.GetComponent<AudioSource>().pitch:F2}; "
                    + $"parade cat base {scene.parade.catCustomizers[0].baseColor}");
            }
        }
    }
}
