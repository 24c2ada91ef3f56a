using System;
using System.IO;
using Unity.Entities;
using UnityEngine;
using Xunit;

// The tests share the engine's static state (console, PlayerPrefs, singletons), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the engine does for the tests: worlds, audio, and its printed output.
static class Scene
{
    // A world with every system of the game, as the program creates it.
    public static World NewWorld()
    {
        var world = new World("Test");
        world.CreateSystems(typeof(EntityMoverSystem).Assembly);
        return world;
    }

    public static T Get<T>(this World world, Entity e) where T : struct => world.EntityManager.GetComponentData<T>(e);

    // Audio at full volume with a clip for each sound type.
    public static void Audio()
    {
        var mixer = new GameObject("Audio").AddComponent<AudioManager>();
        mixer.SetMasterVolume(1f);
        mixer.SetSFXVolume(1f);
        SceneLoader.Load<AudioManager3D>("Audio3D", ("clips", new[]
        {
            new AudioManager3D.SfxClip { type = SfxType.GUNSHOT, clip = AudioClip.Create("shot", 4410, 1, 44100, false) },
            new AudioManager3D.SfxClip { type = SfxType.EXPLOSION, clip = AudioClip.Create("boom", 4410, 1, 44100, false) }
        }));
    }

    // The lines the engine's output devices print while run runs.
    public static string[] Output(Action run)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { run(); }
        finally { Console.SetOut(console); }
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }
}
