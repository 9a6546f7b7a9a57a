/*
 * Builds a small test level and mission, then steps the engine at a fixed 1/30 s for a game time
 * taken from the first argument (default 90 s) and logs spawns, state changes, health changes and
 * weapons starting to fire. Main seeds Unity's random generator and calls MakeLevel, which fills
 * the static spawn and pen fields; only then can MakeScene receive enemy infos that refer to those
 * fields. Each frame, PlayThePlayer applies scripted player damage, and the loop compares every
 * character with what earlier frames recorded. Print stamps each line with the game time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The engine's part: makes the objects of one small mission, runs its frames for a fixed game
/// time at a fixed step and prints what happens.
/// </summary>
public static class Program
{
    /// <summary>
    /// Thirty frames per game second; it is both the engine step and the divisor that turns seconds
    /// into frame numbers in PlayThePlayer.
    /// </summary>
    private const float Step = 1 / 30f;

    /// <summary>
    /// These stay null until MakeLevel assigns them, and Main reads them when it builds the enemy
    /// infos.
    /// </summary>
    public static DroneSpawn RageDroneSpawn, FriendSpawn;
    public static Spawn CoverDroneSpawn, ChickenSpawn;
    public static HdPen PenLeft, PenRight;

    public static void Main(string[] args)
    {
        // The loop runs while frame * Step < seconds, so 90 s gives frames 0 to 2699; float.Parse
        // throws on a first argument that is not a number.
        var seconds = args.Length > 0 ? float.Parse(args[0]) : 90;
        // A fixed seed makes UnityEngine.Random draws repeat from run to run.
        UnityEngine.Random.InitState(7);
        MakeLevel();
        // No info sets stage, so all five belong to stage 0; the hunter-killer has no spawn, so
        // Hive.Update places it at its firstPen instead.
        var scene = MakeScene(
            new Hive.EnemyInfo { enemy = "RageDrone", spawn = RageDroneSpawn },
            new Hive.EnemyInfo { enemy = "Drone", spawn = CoverDroneSpawn },
            new Hive.EnemyInfo { enemy = "Chicken", spawn = ChickenSpawn },
            new Hive.EnemyInfo { enemy = "HunterKillerMini", firstPen = PenLeft },
            new Hive.EnemyInfo { enemy = "Drone", spawn = FriendSpawn, friend = true });
        scene.WarStateEnabled = true;
        scene.GetComponent<Mission>().EnemyAccuracyModifier = 0.9f;

        // These hold what was last printed for each character, so a line appears only when
        // something changes.
        var names = new Dictionary<Character, string>();
        var states = new Dictionary<Character, Type>();
        var healths = new Dictionary<Character, float>();
        // Weapons that were firing last frame, so each burst is printed once, when it starts.
        var shooting = new HashSet<Weapon>();
        for (var frame = 0; frame * Step < seconds; frame++)
        {
            Engine.Frame(Step);
            // Subscribed once, after the first engine frame has run.
            if (frame == 0) global::Main.Instance.Events.onStageCompleted += stage => Print("stage " + stage + " completed");
            PlayThePlayer(scene, frame);
            foreach (var c in scene.Hive.characters)
            {
                if (!names.ContainsKey(c))
                {
                    // Numbers follow the order of first sighting; for example, the friend drone
                    // seen third becomes "friend Drone#3", while the player is a Human and gets no
                    // prefix.
                    names[c] = (c.IsFriend() && !(c is Human) ? "friend " : "") + c.gameObject.name + "#" + (names.Count + 1);
                    Print(names[c] + " spawned at " + c.transform.position);
                    healths[c] = c.health;
                }
                // GetValueOrDefault gives null for an unrecorded character, so its first state
                // prints; only a change of type prints, so a new Staying after a Staying does not.
                if (c.state != null && states.GetValueOrDefault(c) != c.state.GetType())
                {
                    states[c] = c.state.GetType();
                    Print(names[c] + " enters " + states[c].Name);
                }
                // Exact comparison, so any change prints; a newly seen character starts from its
                // current health and prints nothing on the frame it spawns.
                if (c.health != healths[c])
                {
                    Print(names[c] + " health " + healths[c] + " -> " + c.health);
                    healths[c] = c.health;
                }
            }
            // This checks every Weapon in the scene, not only those of the hive's characters.
            foreach (var weapon in UnityEngine.Object.FindObjectsOfType<Weapon>())
            {
                // HashSet.Add returns false for a weapon already in the set, so only the frame on
                // which shooting starts prints.
                if (weapon.IsShooting() && shooting.Add(weapon))
                {
                    // The owner is the recorded character whose transform is the weapon's root;
                    // First throws if no recorded character matches.
                    Print(names.First(p => weapon.transform.root == p.Key.transform).Value + " fires " + weapon.name);
                }
                if (!weapon.IsShooting()) shooting.Remove(weapon);
            }
        }
        Print("the player's health: " + scene.Hive.player.health);
    }

    /// <summary>
    /// The player's input, which these scripts do not hold: an EMP hit on the hunter-killer at
    /// 40 s, and from 60 s on, twice a second, a shot at each enemy's weak spot, scanned first.
    /// </summary>
    private static void PlayThePlayer(Scene scene, int frame)
    {
        var player = scene.Hive.player;
        // 40 s is converted to a frame index by dividing by Step and truncating, so the EMP lands
        // on that single frame.
        if (frame == (int)(40 / Step))
        {
            Print("the player's EMP hits the hunter-killer");
            foreach (var hunter in scene.Hive.characters.OfType<HunterKillerMini>().ToList())
            {
                hunter.Damage(new DamageInfo { damage = 1, killer = player, stunned = true, stunTime = 2 });
            }
        }
        // From 60 s on, every 15th frame fires, which at 30 frames a second is twice a second.
        if (frame < (int)(60 / Step) || frame % 15 != 0) return;
        foreach (var enemy in scene.Enemies.ToList())
        {
            enemy.Scan(2);
            var spot = enemy.GetWeakSpot();
            // The hit point is the centre of the weak spot's bounds, so IsWeakSpotHit measures 0,
            // within 0.2; each enemy's GetWeakSpot must return a collider, or spot.gameObject
            // throws.
            enemy.Damage(new HitInfo { damage = 5, killer = player, hitObject = spot.gameObject, hitPoint = spot.bounds.center, weakSpotDistance = 0.2f });
        }
    }

    /// <summary>
    /// The ground, the player's cover at the origin facing the enemy covers 20 units ahead, drone
    /// spawns (one with places, one with only a waypoint, the friend's behind the player), chicken
    /// places and two connected fly pens.
    /// </summary>
    public static void MakeLevel()
    {
        // The box is 1 unit tall and centred at y = -0.5, so its top lies at y = 0.
        Make("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        MakeCover<PlayerCover>("PlayerCover", Vector3.zero);
        // MakeCover turns covers with z > 0 by 180°, so these three face back toward the player's
        // cover at the origin.
        MakeCover<EnemyCover>("EnemyCoverLeft", new Vector3(-6, 0, 20));
        MakeCover<EnemyCover>("EnemyCoverMiddle", new Vector3(0, 0, 22));
        MakeCover<EnemyCover>("EnemyCoverRight", new Vector3(6, 0, 20));
        // The DronePlaces below are made as children of this spawn so that GetAllDronePlacesCopy
        // finds them; Place1 is the one allowed first.
        RageDroneSpawn = Make("RageDroneSpawn", new Vector3(-10, 6, 30)).AddComponent<DroneSpawn>();
        Make("Place1", new Vector3(-6, 4, 14), RageDroneSpawn.gameObject).AddComponent<DronePlace>().canBeFirst = true;
        Make("Place2", new Vector3(-2, 4.5f, 15), RageDroneSpawn.gameObject).AddComponent<DronePlace>();
        Make("Place3", new Vector3(3, 4, 14), RageDroneSpawn.gameObject).AddComponent<DronePlace>();
        // This is a plain Spawn, not a DroneSpawn, so Hive never marks it as taken, and it has no
        // places, only a waypoint.
        CoverDroneSpawn = Make("CoverDroneSpawn", new Vector3(10, 6, 30)).AddComponent<Spawn>();
        CoverDroneSpawn.waypoints.Add(new Vector3(8, 5, 24));
        FriendSpawn = Make("FriendSpawn", new Vector3(0, 3, -6)).AddComponent<DroneSpawn>();
        Make("FriendPlace1", new Vector3(-2, 2.5f, -2), FriendSpawn.gameObject).AddComponent<DronePlace>().canBeFirst = true;
        Make("FriendPlace2", new Vector3(2, 2.5f, -2), FriendSpawn.gameObject).AddComponent<DronePlace>();
        ChickenSpawn = Make("ChickenSpawn", new Vector3(0, 0, 30)).AddComponent<Spawn>();
        // Hive.Spawn copies the spawn's rotation, so the chicken starts facing -z, toward the
        // player.
        ChickenSpawn.transform.rotation = Quaternion.Euler(0, 180, 0);
        Make("ChickenPlaceLeft", new Vector3(-5, 0, 24)).AddComponent<ChickenPlace>();
        Make("ChickenPlaceRight", new Vector3(5, 0, 24)).AddComponent<ChickenPlace>();
        PenLeft = MakePen("FlyPenLeft", new Vector3(-8, 3, 12));
        PenRight = MakePen("FlyPenRight", new Vector3(8, 3, 12));
        // Links are made in both directions, so each pen lists the other as a connector.
        PenLeft.connectors.Add(PenRight);
        PenRight.connectors.Add(PenLeft);
    }

    /// <summary>
    /// Main and the mission scene with its enemies; they start on the next frame.
    /// </summary>
    public static Scene MakeScene(params Hive.EnemyInfo[] enemies)
    {
        new GameObject("Main").AddComponent<Main>();
        var sceneObject = new GameObject("Scene");
        var mission = sceneObject.AddComponent<Mission>();
        mission.enemies.AddRange(enemies);
        // Scene is added last, after the mission's enemy list has been filled.
        return sceneObject.AddComponent<Scene>();
    }

    private static void Print(string text)
    {
        // For example, time 12.3 prints as " 12.30", so the times line up in a column six
        // characters wide.
        Console.WriteLine(Time.time.ToString("F2").PadLeft(6) + "  " + text);
    }

    private static GameObject Make(string name, Vector3 position, GameObject parent = null)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = position;
        // worldPositionStays is true, so the child keeps the world position it was given, not one
        // relative to its parent.
        if (parent != null) gameObject.transform.SetParent(parent.transform, true);
        return gameObject;
    }

    /// <summary>
    /// A low wall with the place to hide behind it (inside) and to step out to (outside); both
    /// sides face each other along z.
    /// </summary>
    private static T MakeCover<T>(string name, Vector3 position) where T : Cover, new()
    {
        var gameObject = Make(name, position);
        // Example: EnemyCoverLeft at (-6, 0, 20) is turned 180°, so the wall at local (0, 0.3, 1)
        // lands at world z = 19, between it and the player; the player's cover keeps its rotation
        // and gets its wall at z = 1.
        gameObject.transform.rotation = Quaternion.Euler(0, position.z > 0 ? 180 : 0, 0);
        var wall = Make("Wall", Vector3.zero, gameObject);
        wall.transform.localPosition = new Vector3(0, 0.3f, 1);
        wall.layer = Const.LayerObstacles;
        // The box is 0.6 tall, centred 0.3 up, so it rests on the ground.
        wall.AddComponent<BoxCollider>().size = new Vector3(2, 0.6f, 0.4f);
        var cover = gameObject.AddComponent<T>();
        // Inside is placed at the cover's own world origin.
        cover.inside = Make("Inside", position, gameObject).transform;
        cover.outside = Make("Outside", Vector3.zero, gameObject).transform;
        // For the 180°-turned EnemyCoverLeft, this local point becomes world (-7.5, 0, 19.5).
        cover.outside.localPosition = new Vector3(1.5f, 0, 0.5f);
        return cover;
    }

    private static HdPen MakePen(string name, Vector3 position)
    {
        var pen = Make(name, position).AddComponent<HdPen>();
        pen.Type = HdPen.eType.Fly;
        return pen;
    }
}
