/*
 * Tests for the HunterKillerMini enemy. Each test builds a fresh level and a scene whose one enemy
 * is a hunter that starts in Program.PenLeft. It then runs frames through World.RunUntil and
 * checks the hunter's state name, its position and whether each pen has room. The tests share the
 * static pens, which World.Level rebuilds each time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HunterKillerMiniTests
{
    /// <summary>
    /// World.Level is called first so that pens and engine state from an earlier test are rebuilt.
    /// Single throws unless the scene spawned exactly one hunter.
    /// </summary>
    private static HunterKillerMini StartHunter(out Scene scene, bool nonAggressive = false)
    {
        World.Level();
        scene = World.Start(new Hive.EnemyInfo { enemy = "HunterKillerMini", firstPen = Program.PenLeft, nonAggressive = nonAggressive });
        return scene.Hive.characters.OfType<HunterKillerMini>().Single();
    }

    private static bool InPen(Character character, HdPen pen)
    {
        // A small tolerance allows for float drift. For a pen of size x 4, an offset.x up to 2.1
        // still counts as inside, while z must be within 0.1.
        var offset = character.transform.position - pen.transform.position;
        return Mathf.Abs(offset.x) <= pen.size.x / 2 + 0.1f && Mathf.Abs(offset.y) <= pen.size.y / 2 + 0.1f && Mathf.Abs(offset.z) < 0.1f;
    }

    [Fact]
    public void ItStartsInItsFirstPenHopsToTheConnectedOneAndItsVolleyDamagesThePlayer()
    {
        Scene scene;
        var hunter = StartHunter(out scene);

        // The hunter occupies its first pen from the start, so that pen has no room.
        Assert.False(Program.PenLeft.HasRoom());
        Assert.True(World.RunUntil(() => World.State(hunter) == "Waiting", 5));
        Assert.True(InPen(hunter, Program.PenLeft));
        Assert.True(World.RunUntil(() => World.State(hunter) == "MovingToCover", 1));
        // While moving to cover, the hunter has already claimed the right pen and released the
        // left one.
        Assert.False(Program.PenRight.HasRoom());
        Assert.True(Program.PenLeft.HasRoom());
        Assert.True(World.RunUntil(() => World.State(hunter) == "Waiting", 10));
        Assert.True(InPen(hunter, Program.PenRight));

        // War state is enabled only after the hunter sits in the right pen, so the volley is fired
        // from there.
        scene.WarStateEnabled = true;
        Assert.True(World.RunUntil(() => World.State(hunter) == "PostShoot", 15));
        Assert.True(scene.Hive.player.health < 1000);
    }

    [Fact]
    public void InWarStateItStaysOnANonPatrolPenRightAfterArrivingButHopsFromAPatrolPen()
    {
        Scene scene;
        var hunter = StartHunter(out scene);
        scene.WarStateEnabled = true;

        Assert.True(World.RunUntil(() => World.State(hunter) == "Waiting", 5));
        // In war state, a single frame after arriving at a non-patrol pen already puts the hunter
        // in PreShoot.
        Engine.Frame(World.Step);
        Assert.Equal("PreShoot", World.State(hunter));

        // Once its pen is a patrol pen, the next wait has a duration, and when that ends the
        // hunter moves on rather than shooting.
        Program.PenLeft.IsPatrol = true;
        Assert.True(World.RunUntil(() => World.State(hunter) == "Waiting" && hunter.state.duration > 0, 15));
        Assert.True(World.RunUntil(() => World.State(hunter) != "Waiting", 5));
        Assert.Equal("MovingToCover", World.State(hunter));
    }

    [Fact]
    public void AnEmpHitStunsItForItsTimeMoreHitsExtendItAndThenItResumes()
    {
        Scene scene;
        var hunter = StartHunter(out scene);
        // The pre-stun state is kept so the test can check that the same instance resumes
        // afterwards.
        var moving = hunter.state;

        hunter.Damage(new DamageInfo { damage = 1, stunned = true, stunTime = 2 });
        Assert.Equal("Stunned", World.State(hunter));
        // A second hit adds its time to the stun still running: 2 + 1 = 3.
        hunter.Damage(new DamageInfo { damage = 1, stunned = true, stunTime = 1 });
        Assert.Equal(3, hunter.state.duration);

        // The hunter does not resume within 2.9 s, but does in the next 0.2 s, so around 3 s.
        Assert.False(World.RunUntil(() => hunter.state == moving, 2.9f));
        Assert.True(World.RunUntil(() => hunter.state == moving, 0.2f));
        Assert.True(moving.interrupted);
    }

    [Fact]
    public void NonAggressiveItOnlyHopsTakesNoDamageAndDiesWhenNoConnectorIsFree()
    {
        Scene scene;
        var hunter = StartHunter(out scene, true);

        // In non-aggressive mode the 10 damage is ignored and health stays at 40.
        hunter.Damage(new DamageInfo { damage = 10 });
        Assert.Equal(40, hunter.health);
        Assert.True(World.RunUntil(() => InPen(hunter, Program.PenRight), 10));
        // With the player placed in the left pen, no connected pen is free, so the hunter dies
        // with no killer.
        Program.PenLeft.AddCharacterToFlyPen(scene.Hive.player);

        Assert.True(World.RunUntil(() => hunter.state is Character.NotAlive, 10));
        Assert.Null(hunter.lastDamageInfo.killer);
        Assert.DoesNotContain(hunter.states.xhistory, s => s.GetType().Name.Contains("Shoot"));
    }
}
