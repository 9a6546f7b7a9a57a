using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The mission scene: Awake registers it and its Mission with the MissionManager and makes the
/// Hive, the camera and the effects; Start brings the player into the first PlayerCover; Update
/// runs the Hive.
/// </summary>
public class Scene : MonoBehaviour
{
    public Mission Mission;
    public Hive Hive;
    public GameCamera Camera;
    public EffectsManager EffectsManager;
    public bool WarStateEnabled;
    private List<Cover> _covers;

    public IEnumerable<Character> Enemies
    {
        get { return Hive.characters.Where(c => c.IsEnemy() && FilterChar(c)); }
    }

    void Awake()
    {
        Mission = GetComponent<Mission>();
        // Debris does not collide with the characters, as the engine's layer settings would have it.
        Physics.IgnoreLayerCollision(0, Const.LayerRagdoll);
        _covers = FindObjectsOfType<Cover>().ToList();
        Singleton<MissionManager>.Instance.CurrentSceneInfo = this;
        Singleton<MissionManager>.Instance.CurrentMission = Mission;
        Hive = new Hive(Mission.enemies);
        Camera = new GameCamera();
        EffectsManager = new EffectsManager();
    }

    void Start()
    {
        var cover = (PlayerCover)GetCovers(Mission.CoverFilter.Player).First();
        Hive.SpawnPlayer(cover);
        Camera.position = Hive.player.Eyes();
    }

    void Update()
    {
        Hive.Update();
    }

    public List<Cover> GetCovers(Mission.CoverFilter filter)
    {
        return _covers.Where(c => filter == Mission.CoverFilter.Player ? c is PlayerCover : c is EnemyCover).ToList();
    }

    /// <summary>
    /// Whether the character is still one to fight: alive, and aggressive unless those are allowed.
    /// </summary>
    public bool FilterChar(Character character, bool allowNonAggressive = false)
    {
        return character != null && character.gameObject && character.IsAlive() && (allowNonAggressive || !character.IsNonAggressive());
    }
}
