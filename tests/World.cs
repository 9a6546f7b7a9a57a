using System;
using UnityEngine;
using Xunit;

// The engine and the game keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's level, a scene of the given enemies on it, and the frames to run it.
/// </summary>
public static class World
{
    public const float Step = 1 / 30f;

    public static void Level()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        Program.MakeLevel();
    }

    /// <summary>
    /// The scene on the level, after its first frame.
    /// </summary>
    public static Scene Start(params Hive.EnemyInfo[] enemies)
    {
        var scene = Program.MakeScene(enemies);
        Engine.Frame(Step);
        return scene;
    }

    /// <summary>
    /// Runs frames until done says so or the game time is over; tells whether it was done.
    /// </summary>
    public static bool RunUntil(Func<bool> done, float seconds)
    {
        for (var time = 0f; time < seconds; time += Step)
        {
            if (done()) return true;
            Engine.Frame(Step);
        }
        return done();
    }

    /// <summary>
    /// The name of the character's current state, which may be a class's own nested state.
    /// </summary>
    public static string State(Character character)
    {
        return character.state.GetType().Name;
    }
}
