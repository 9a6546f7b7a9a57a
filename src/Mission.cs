using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mission on the scene: its enemies and its difficulty, and where each side fights.
/// </summary>
public class Mission : MonoBehaviour
{
    public enum CoverFilter { Enemy, Player }

    public List<Hive.EnemyInfo> enemies = new List<Hive.EnemyInfo>();
    public float EnemyAccuracyModifier = 1;
    public float preShootTimeMod;
    public float flyingPreShootTimeMod;

    /// <summary>
    /// The middle of the side's covers.
    /// </summary>
    public Vector3 FightingPos(CoverFilter filter)
    {
        return Util.VectorsAverage(Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(filter), c => c.inside.position);
    }

    /// <summary>
    /// The horizontal direction from the player's side to the enemies'.
    /// </summary>
    public Vector3 FightingDir()
    {
        return (FightingPos(CoverFilter.Enemy) - FightingPos(CoverFilter.Player)).ZeroY().normalized;
    }

    /// <summary>
    /// The fraction added to pre-shoot times; flying enemies have their own.
    /// </summary>
    public float PreShootTimeMod(bool flying = false)
    {
        return flying ? flyingPreShootTimeMod : preShootTimeMod;
    }
}
