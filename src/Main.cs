/*
 * Awake stores this component as the static Instance and reads the GameData text asset from
 * Resources into weapon and character tables. It then gives each weapon entry its dictionary key
 * as its name and makes fresh events and statistics. OnDestroy clears Instance only while it still
 * points here, so a newer Main stays registered.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's start: Awake loads the game data from Resources and holds the events and the
/// statistics.
/// </summary>
public class Main : MonoBehaviour
{
    public class GameData
    {
        public Dictionary<string, WeaponData> weapons;
        public Dictionary<string, CharacterData> characters;
    }

    public class GameEvents
    {
        public event Action<int> onStageCompleted;

        public void StageCompleted(int stage)
        {
            if (onStageCompleted != null) onStageCompleted(stage);
        }
    }

    public class MissionStatistics
    {
        public int weakSpotHits;
    }

    public class GameStatistics
    {
        public MissionStatistics missionStatistics = new MissionStatistics();
    }

    public static Main Instance { get; private set; }

    public GameData Data;
    public GameEvents Events;
    public GameStatistics Statistics;

    public static bool Exists
    {
        get { return Instance; }
    }

    void Awake()
    {
        Instance = this;
        // IncludeFields is needed because these types use public fields, which System.Text.Json
        // otherwise skips, leaving the tables null.
        Data = JsonSerializer.Deserialize<GameData>(Resources.Load<TextAsset>("GameData").text, new JsonSerializerOptions { IncludeFields = true });
        foreach (var pair in Data.weapons) pair.Value.name = pair.Key;
        Events = new GameEvents();
        Statistics = new GameStatistics();
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
