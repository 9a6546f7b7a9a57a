/*
 * Tests drone enemies: flying a waypoint, hovering at its places, volley damage matching the
 * planned damage, choosing places from the spawn or from around the covers, a friendly drone's
 * targeting and departure, dodge reactions, and freeing the spawn on death. Field reads any public
 * or private instance field by reflection. Places uses it to pull each entry's "place" vector from
 * the drone's "places" collection, so these tests depend on those field names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DroneTests
{
    private static object Field(object owner, string name)
    {
        // GetField returns null for an unknown name, so a renamed field surfaces here as a
        // NullReferenceException.
        return owner.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private static List<Vector3> Places(Drone drone)
    {
        return ((IEnumerable)Field(drone, "places")).Cast<object>().Select(p => (Vector3)Field(p, "place")).ToList();
    }

    [Fact]
    public void TheDroneFliesItsWaypointHoversAtItsPlacesAndItsVolleyDamagesThePlayerAsPlanned()
    {
        World.Level();
        // The waypoint is added to the shared spawn before World.Start, so the drone created there
        // picks it up.
        Program.RageDroneSpawn.waypoints.Add(new Vector3(-8, 5, 24));
        var scene = World.Start(new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn });
        var drone = scene.Hive.characters.OfType<Drone>().Single();
        var player = scene.Hive.player;

        Assert.True(World.RunUntil(() => Vector3.Distance(drone.transform.position, new Vector3(-8, 5, 24)) < 0.1f, 10));
        Assert.True(World.RunUntil(() => World.State(drone) == "Waiting", 10));
        Assert.Contains(Program.RageDroneSpawn.GetAllDronePlacesCopy(), p => Vector3.Distance(p.transform.position, drone.transform.position) < 0.1f);
        Assert.True(World.RunUntil(() => World.State(drone) == "Shoot", 30));
        // The planned damage is summed as the volley begins, before any of it lands.
        var planned = drone.gameObject.GetComponentsInChildren<Weapon>().Sum(w => w.plannedDamage);
        var before = player.health;
        Assert.True(World.RunUntil(() => World.State(drone) == "PostShoot", 5));

        Assert.True(planned > 0);
        // The precision argument compares health to 3 decimal places.
        Assert.Equal(before - planned, player.health, 3);
    }

    [Fact]
    public void PlacesComeFromTheSpawnOrElseFromAroundTheEnemyCovers()
    {
        World.Level();
        var scene = World.Start(
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = Program.CoverDroneSpawn });
        var fromSpawn = Places(scene.Hive.characters.OfType<Drone>().First());
        var fromCovers = Places(scene.Hive.characters.OfType<Drone>().Last());
        // The test takes the player's cover to be at (0, 1, 0).
        var playerCover = new Vector3(0, 1, 0);

        // Both sides are sorted by x, so the order in which the drone stores its places does not
        // matter.
        Assert.Equal(Program.RageDroneSpawn.GetAllDronePlacesCopy().Select(p => p.transform.position).OrderBy(p => p.x), fromSpawn.OrderBy(p => p.x));
        Assert.InRange(fromCovers.Count, 1, 40);
        Assert.All(fromCovers, p =>
        {
            // Every cover-derived place must lie 2.5 to 4.5 units high and at least 4 units from
            // the origin horizontally.
            Assert.InRange(p.y, 2.5f, 4.5f);
            Assert.True(p.ZeroY().magnitude >= 4);
            // The line from the point 60% of the way toward the player's cover back to the place
            // must be clear for a sphere of radius 0.1.
            Assert.False(Util.AnyObstaclesSphere(Vector3.Lerp(p, playerCover, 0.6f), p, 0.1f));
            // No place may stand alone: another one must lie within 15 units.
            Assert.Contains(fromCovers, q => q != p && Vector3.Distance(p, q) < 15);
        });
    }

    [Fact]
    public void AFriendWithoutSpawnPlacesHoversInFrontOfThePlayersCoverAndShoots()
    {
        World.Level();
        var scene = World.Start(
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = Program.CoverDroneSpawn, friend = true });
        var friend = scene.Hive.characters.OfType<Drone>().Single(d => d.IsFriend());
        var places = Places(friend);

        Assert.NotEmpty(places);
        Assert.All(places, p =>
        {
            // A friend's places sit lower, 2 to 2.5 units high and 1 to 7 units along z.
            Assert.InRange(p.y, 2f, 2.5f);
            Assert.InRange(p.z, 1f, 7f);
        });
        Assert.True(World.RunUntil(() => World.State(friend) == "Shoot", 30));
        var enemy = scene.Enemies.Single();
        // The friend's first target must be the scene's only enemy.
        Assert.Same(enemy, ((List<Character>)Field(friend, "enemies"))[0]);
        var before = enemy.health;
        Assert.True(World.RunUntil(() => enemy.health < before, 5));
    }

    [Fact]
    public void AFriendTargetsRegularEnemiesBeforeBossesAndFliesAwayWhenNoneIsLeft()
    {
        World.Level();
        var scene = World.Start(
            new Hive.EnemyInfo { enemy = "Chicken", spawn = Program.ChickenSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = Program.CoverDroneSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = Program.FriendSpawn, friend = true });
        var friend = scene.Hive.characters.OfType<Drone>().Single(d => d.IsFriend());

        Assert.True(World.RunUntil(() => World.State(friend) == "Shoot", 10));
        var targets = (List<Character>)Field(friend, "enemies");
        // The regular drone is listed before the Chicken.
        Assert.IsType<Drone>(targets[0]);
        Assert.IsType<Chicken>(targets[1]);

        // ToList takes a copy, so the loop does not enumerate Enemies while deaths may change it.
        foreach (var enemy in scene.Enemies.ToList()) enemy.AutoDieWithOutKiller();
        Engine.Frame(World.Step);
        // One frame after the last enemy dies, the friend must plan to move and then vanish.
        Assert.Equal(new[] { "MovingToPlace", "Vanishing" }, friend.states.xplan.Select(s => s.GetType().Name));
        Assert.True(World.RunUntil(() => !scene.Hive.characters.Contains(friend), 15));
        // It leaves toward negative z.
        Assert.True(friend.transform.position.z < 0);
    }

    [Fact]
    public void ADodgeSendsItBackToAFreshDecisionButNotWhileMovingUnlessSuperdodge()
    {
        World.Level();
        var scene = World.Start(new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn });
        var drone = scene.Hive.characters.OfType<Drone>().Single();
        // With a dodge value of 100, the test expects each hit below to cause a dodge.
        drone.data.mods["dodge"] = new[] { 100f };

        drone.Damage(new DamageInfo { damage = 1 });
        // A hit while the drone is moving leaves it moving.
        Assert.Equal("MovingToPlace", World.State(drone));

        Assert.True(World.RunUntil(() => World.State(drone) == "PreShoot", 30));
        drone.Damage(new DamageInfo { damage = 1 });
        // A hit in PreShoot sends it back to Waiting.
        Assert.Equal("Waiting", World.State(drone));

        Assert.True(World.RunUntil(() => World.State(drone) == "MovingToPlace", 30));
        drone.data.mods["superdodge"] = new[] { 100f };
        drone.Damage(new DamageInfo { damage = 1 });
        // With superdodge, even a hit while moving sends it to Waiting.
        Assert.Equal("Waiting", World.State(drone));
    }

    [Fact]
    public void DyingFreesItsSpawnForTheNextDrone()
    {
        World.Level();
        var scene = World.Start(
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn },
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = Program.RageDroneSpawn });
        // Single proves that only one of the two drones is out at first.
        var first = scene.Hive.characters.OfType<Drone>().Single();

        first.AutoDieWithOutKiller();
        // The second drone must appear within one second of the first drone's death.
        Assert.True(World.RunUntil(() => scene.Hive.characters.OfType<Drone>().Any(d => d != first), 1));
    }
}
