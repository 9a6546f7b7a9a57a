/*
 * Tests how damage reaches enemies in a level with a drone: the weak-spot multiplier with its
 * counter and report, the non-aggressive flag, the move from Dying to Dead, and an explosion whose
 * filter and radius decide who is hit. LastReport reads the private _status field of Character by
 * reflection, so renaming that field breaks these tests.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests
{
    private static Drone StartDrone(out Scene scene)
    {
        World.Level();
        scene = World.Start(new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn });
        return scene.Hive.characters.OfType<Drone>().Single();
    }

    private static string LastReport(Character character)
    {
        var status = (Status)typeof(Character).GetField("_status", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(character);
        return status.reports.LastOrDefault();
    }

    [Fact]
    public void AWeakSpotHitMultipliesCountsAndReportsAndOtherHitsDoNot()
    {
        Scene scene;
        var drone = StartDrone(out scene);
        drone.Scan(2, false);
        var spot = drone.GetWeakSpot();
        var health = drone.health;

        // After Scan(2, false), a hit of 3 at the spot's centre costs 6 health, adds 1 to the
        // mission's weak-spot count and reports a critical hit.
        drone.Damage(new HitInfo { damage = 3, hitObject = spot.gameObject, hitPoint = spot.bounds.center, weakSpotDistance = 0.2f });
        Assert.Equal(health - 6, drone.health);
        Assert.Equal(1, Main.Instance.Statistics.missionStatistics.weakSpotHits);
        Assert.Equal("[ff0000]Critical Hit!", LastReport(drone));

        // One unit above the centre is outside the 0.2 weak-spot distance, so only the plain 3 is
        // taken (6 + 3 = 9) and the count stays at 1.
        drone.Damage(new HitInfo { damage = 3, hitObject = spot.gameObject, hitPoint = spot.bounds.center + Vector3.up, weakSpotDistance = 0.2f });
        Assert.Equal(health - 9, drone.health);
        Assert.Equal(1, drone.GetWeakSpotHits());
    }

    [Fact]
    public void ANonAggressiveEnemyTakesNoDamage()
    {
        Scene scene;
        var drone = StartDrone(out scene);
        drone.isNonAggressive = true;

        drone.Damage(new DamageInfo { damage = 10 });

        // Health stays at the drone's full 30.
        Assert.Equal(30, drone.health);
    }

    [Fact]
    public void DamageToNoHealthGoesDyingThenDead()
    {
        Scene scene;
        var drone = StartDrone(out scene);

        // A hit of 30 uses up all of the drone's 30 health.
        drone.Damage(new DamageInfo { damage = 30 });

        Assert.IsType<Character.Dying>(drone.state);
        Assert.True(World.RunUntil(() => drone.state is Character.Dead, 6));
    }

    [Fact]
    public void AnExplosionDamagesOnlyWhatItsFilterAcceptsWithinItsRadius()
    {
        World.Level();
        var scene = World.Start(
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = Program.CoverDroneSpawn });
        var near = scene.Hive.characters.OfType<Drone>().First();
        var far = scene.Hive.characters.OfType<Drone>().Last();
        var player = scene.Hive.player;
        player.transform.position = near.transform.position + Vector3.right;

        // The filter accepts only drones, so the player standing one unit away keeps its 1000. The
        // near drone drops from 30 to 20, and the far drone stays at 30 because it is out of
        // range.
        Util.ExplosionDealsDamage(10, 0, 0, WeaponData.AmmoType.Jacketed, near.Center(), 3, 3, null, null, 100, c => c is Drone, null, false);

        Assert.Equal(20, near.health);
        Assert.Equal(30, far.health);
        Assert.Equal(1000, player.health);
    }
}
