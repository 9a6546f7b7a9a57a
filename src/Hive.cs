using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The mission's characters: spawns the enemies stage by stage, updates every character each
/// frame, removes the dead and tells when a stage is completed. It plans how much damage each
/// character may deal (its dps over time, less what its volleys have taken) and knows who is aiming
/// at the player.
/// </summary>
public class Hive
{
    public class EnemyInfo
    {
        public string enemy;
        public Spawn spawn;
        public HdPen firstPen;
        public bool friend;
        public bool nonAggressive;
        public int stage;
    }

    public readonly List<Character> characters = new List<Character>();
    public readonly Dictionary<Character, float> snipers = new Dictionary<Character, float>();
    public Human player;
    private readonly List<EnemyInfo> _waiting;
    private readonly HashSet<DroneSpawn> _takenSpawns = new HashSet<DroneSpawn>();
    private readonly int _lastStage;
    private int _stage;

    public Hive(List<EnemyInfo> enemies)
    {
        _waiting = enemies.ToList();
        _lastStage = enemies.Count == 0 ? -1 : enemies.Max(e => e.stage);
    }

    public void SpawnPlayer(PlayerCover cover)
    {
        player = (Human)Spawn(new EnemyInfo { enemy = "Player", friend = true }, cover.inside);
        player.cover = cover;
    }

    public void Update()
    {
        foreach (var gone in characters.Where(c => c != player && (c.state is Character.Dead || !c.gameObject)).ToList())
        {
            characters.Remove(gone);
            snipers.Remove(gone);
            gone.Destroy();
        }
        if (_stage <= _lastStage && !_waiting.Any(e => e.stage == _stage) && !characters.Any(c => c.IsEnemy() && c.enemyInfo.stage == _stage))
        {
            Main.Instance.Events.StageCompleted(_stage++);
        }
        foreach (var info in _waiting.Where(e => e.stage == _stage).ToList())
        {
            if (info.spawn is DroneSpawn && _takenSpawns.Contains((DroneSpawn)info.spawn)) continue;
            _waiting.Remove(info);
            Spawn(info, info.spawn != null ? info.spawn.transform : info.firstPen.transform);
        }
        foreach (var character in characters.ToList())
        {
            if (character.IsAlive()) character.plannedDamage += character.data.dps * Time.deltaTime;
            character.Update();
        }
    }

    /// <summary>
    /// Makes the character that the info's data names from its prefab at the place.
    /// </summary>
    public Character Spawn(EnemyInfo info, Transform at)
    {
        var data = Main.Instance.Data.characters[info.enemy];
        var gameObject = (GameObject)Object.Instantiate(Resources.Load(data.prefab), at.position, at.rotation);
        gameObject.name = info.enemy;
        var character = (Character)Activator.CreateInstance(Type.GetType(data.@class), gameObject, gameObject.AddComponent<LODObject>());
        characters.Add(character);
        if (info.spawn is DroneSpawn) _takenSpawns.Add((DroneSpawn)info.spawn);
        character.Init(info);
        return character;
    }

    /// <summary>
    /// The player for enemies, or with the character's override percentage a living friend of the
    /// player's instead; a friend targets the first enemy.
    /// </summary>
    public static Character GetTargetPlayers(Character character, float overridePercentage)
    {
        var hive = character.Scene.Hive;
        if (!character.IsEnemy()) return character.Scene.Enemies.FirstOrDefault();
        var friend = hive.characters.FirstOrDefault(c => c.IsFriend() && c != hive.player && c.IsAlive());
        return friend != null && Util.Chance(overridePercentage) ? friend : hive.player;
    }

    public static Character GetTarget(Character character)
    {
        return GetTargetPlayers(character, character.mTargetOverrridePercentage);
    }

    public void StartSnipering(Character character, float duration)
    {
        snipers[character] = Time.time + duration;
    }

    public void StopSnipering(Character character)
    {
        snipers.Remove(character);
    }

    public void FreeDroneSpawn(DroneSpawn spawn)
    {
        _takenSpawns.Remove(spawn);
    }
}
