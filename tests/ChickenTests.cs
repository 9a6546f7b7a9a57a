/*
 * Tests a Chicken enemy with xUnit. Each test builds the level, starts the chicken from its spawn,
 * then waits with World.RunUntil until an expected state or condition appears. StartChicken can
 * also overwrite the "chicken" mod values in the shared character data once the scene has started.
 * The tests cover the sleep, wake, walk and shoot sequence; the weighted weapon choice; the damage
 * split across rocket launchers; step sounds, checked through the stub sound manager's log; and
 * the weak-spot choice.
 */
using System.Linq;
using Glu.SoundManager;
using UnityEngine;
using Xunit;

public class ChickenTests
{
    private static Chicken StartChicken(out Scene scene, params float[] chickenParams)
    {
        World.Level();
        scene = World.Start(new Hive.EnemyInfo { enemy = "Chicken", spawn = Program.ChickenSpawn });
        // The mods are written after World.Start, so they count only where the chicken reads them
        // later. With no arguments, the stored values are left as they are.
        if (chickenParams.Length > 0) Main.Instance.Data.characters["Chicken"].mods["chicken"] = chickenParams;
        // Single throws unless the scene holds exactly one Chicken.
        return scene.Hive.characters.OfType<Chicken>().Single();
    }

    private static bool LampsOn(Chicken chicken)
    {
        // All is true for an empty sequence, so a chicken with no LampGlowPos children counts as
        // lit.
        return Util.FindCustomChildren(chicken.gameObject, o => o.name == "LampGlowPos").All(o => o.activeSelf);
    }

    [Fact]
    public void ItSleepsWakesWalksToTheNearestPlaceAndItsVolleyDamagesThePlayer()
    {
        Scene scene;
        // Judging by the weapon-choice tests below, the first three values weight machinegun,
        // cannon and rockets in that order, so 1, 0, 0 allows only the machinegun.
        var chicken = StartChicken(out scene, 1, 0, 0, 300, 300, 80);
        var player = scene.Hive.player;

        Assert.Equal("Sleeping", World.State(chicken));
        Assert.False(LampsOn(chicken));
        // Each wait starts where the previous one ended, so the states must appear in this order,
        // each within its own limit.
        Assert.True(World.RunUntil(() => World.State(chicken) == "WakingUp", 1.1f));
        Assert.True(World.RunUntil(() => World.State(chicken) == "Walking", 3.5f));
        Assert.True(LampsOn(chicken));
        Assert.True(World.RunUntil(() => World.State(chicken) == "Waiting", 10));
        // Arriving counts only within 2 units of the place at (-5, 0, 24).
        Assert.True(Vector3.Distance(chicken.transform.position, new Vector3(-5, 0, 24)) <= 2);
        Assert.True(World.RunUntil(() => chicken.IsShootingWithMachinegun(), 10));
        Assert.True(World.RunUntil(() => World.State(chicken) == "PostShoot", 5));
        // The player's health starts at 1000, as the explosion test in CombatTests shows.
        Assert.True(player.health < 1000);
    }

    [Fact]
    public void WithOnePlaceItShootsAgainInsteadOfWalkingToAnother()
    {
        World.Level();
        // The place is deactivated before World.Start. With it gone, the test expects two Shoot
        // states but only one Walking state in the history.
        Object.FindObjectsOfType<ChickenPlace>().Single(p => p.name == "ChickenPlaceRight").gameObject.SetActive(false);
        var chicken = World.Start(new Hive.EnemyInfo { enemy = "Chicken", spawn = Program.ChickenSpawn }).Hive.characters.OfType<Chicken>().Single();
        chicken.data.recoverChance = 100;

        // States are matched by type name, because the history holds state objects rather than
        // strings.
        Assert.True(World.RunUntil(() => chicken.states.xhistory.Count(s => s.GetType().Name == "Shoot") == 2, 40));
        Assert.Single(chicken.states.xhistory, s => s.GetType().Name == "Walking");
    }

    [Fact]
    public void TheWeaponIsPickedByTheWeightsAndAZeroWeightNever()
    {
        Scene scene;
        var chicken = StartChicken(out scene, 0, 1, 1, 300, 300, 80);
        var picked = new System.Collections.Generic.HashSet<string>();

        for (var volley = 0; volley < 6; volley++)
        {
            // Waiting for each volley to end before waiting for the next one keeps a single volley
            // from being counted twice.
            Assert.True(World.RunUntil(() => chicken.IsShooting(), 30));
            // The cannon is checked first and rockets second, so "machinegun" is recorded only
            // when neither is firing.
            picked.Add(chicken.IsShootingWithCannon() ? "cannon" : chicken.IsShootingWithRockets() ? "rockets" : "machinegun");
            Assert.True(World.RunUntil(() => !chicken.IsShooting(), 10));
        }

        // A HashSet has no defined order, so the picks are sorted before comparing. Machinegun,
        // with weight 0, must never appear.
        Assert.Equal(new[] { "cannon", "rockets" }, picked.OrderBy(p => p));
    }

    [Fact]
    public void EachLauncherGetsFourRocketsSharingTheTotalDamage()
    {
        Scene scene;
        // Here the last mod value is 40, where the other tests use 80.
        var chicken = StartChicken(out scene, 0, 0, 1, 300, 300, 40);

        Assert.True(World.RunUntil(() => chicken.IsShootingWithRockets(), 20));

        var launchers = chicken.gameObject.GetComponentsInChildren<Launcher>();
        Assert.Equal(2, launchers.Length);
        // With 40 the expected mod is 40 / (4 * 2 * 10) = 40 / 80 = 0.5.
        Assert.All(launchers, l => Assert.Equal(40f / (4 * 2 * 10), l.damageMod));
        // Each has fired its first rocket in the frame the volley began.
        Assert.All(launchers, l => Assert.Equal(3, l.launches));
        Assert.True(World.RunUntil(() => !chicken.IsShooting(), 5));
        // After the volley, every launcher's count is back to 0.
        Assert.All(launchers, l => Assert.Equal(0, l.launches));
    }

    [Fact]
    public void AStompNeedsTheFeetToPartByOverAFifthAndMeetWithinAFiftieth()
    {
        Scene scene;
        var chicken = StartChicken(out scene);
        var played = SoundManager.Instance.played;
        // SoundManager.Instance is a shared static whose log persists across tests, so it is
        // cleared before counting.
        played.Clear();

        // Lifting the foot 0.1 and returning it is expected to give no step sound.
        chicken.leftFoot.localPosition += new Vector3(0, 0.1f, 0);
        Engine.Frame(World.Step);
        chicken.leftFoot.localPosition -= new Vector3(0, 0.1f, 0);
        Engine.Frame(World.Step);
        Assert.DoesNotContain(played, p => p.StartsWith("ED290_step"));

        // Lifting it 0.3 and then dropping it by 0.26 is expected to give exactly one step sound.
        chicken.leftFoot.localPosition += new Vector3(0, 0.3f, 0);
        Engine.Frame(World.Step);
        chicken.leftFoot.localPosition -= new Vector3(0, 0.26f, 0);
        Engine.Frame(World.Step);
        Assert.Single(played, p => p.StartsWith("ED290_step"));
    }

    [Fact]
    public void TheWeakSpotIsACandidateColliderPickedOnceAndNeverOnAnInvulnerableRobot()
    {
        Scene scene;
        var chicken = StartChicken(out scene);
        // No weak spot exists before Scan is called.
        Assert.Null(chicken.GetWeakSpot());

        for (var seed = 0; seed < 8; seed++)
        {
            // Each seed spawns a fresh chicken, and every pick must be one of the three named
            // colliders.
            UnityEngine.Random.InitState(seed);
            var other = (Chicken)scene.Hive.Spawn(new Hive.EnemyInfo { enemy = "Chicken" }, Program.ChickenSpawn.transform);
            other.Scan();
            Assert.Contains(other.GetWeakSpot().name, new[] { "Cockpit", "CannonLeft", "CannonRight" });
        }
        chicken.Scan();
        var spot = chicken.GetWeakSpot();
        // A second Scan must keep the spot already picked.
        chicken.Scan();
        Assert.Same(spot, chicken.GetWeakSpot());

        var invulnerable = (Chicken)scene.Hive.Spawn(new Hive.EnemyInfo { enemy = "Chicken" }, Program.ChickenSpawn.transform);
        // The robot is made invulnerable before its scan, which must then leave it unscanned.
        invulnerable.isInvulnerable = true;
        invulnerable.Scan();
        Assert.False(invulnerable.IsScanned());
    }
}
