using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character's entry in the game data: its class and prefab, health, weapons, timings (t*, with
/// their randomness r*) and mods with their params.
/// </summary>
public class CharacterData
{
    public string @class;
    public string prefab;
    public string deathEffectName;
    public float health;
    public float speed;
    public int tier;
    public bool boss;
    public string weapons = string.Empty;
    public float dps;
    public float recoverChance;
    public float tBeforeShoot, tPreShoot, tShoot, tPostShoot, tAfterShoot, tCovered;
    public float rPreShoot, rShoot, rPostShoot, rCovered;
    public Dictionary<string, float[]> mods = new Dictionary<string, float[]>();

    public GameObject deathEffect
    {
        get { return deathEffectName == null ? null : Resources.Load<GameObject>(deathEffectName); }
    }

    public bool HasMod(string mod)
    {
        return mods.ContainsKey(mod);
    }

    /// <summary>
    /// The mod's param at index, or the default when the mod or the param is missing.
    /// </summary>
    public float GetParam(string mod, int index, float defaultValue)
    {
        float[] param;
        return mods.TryGetValue(mod, out param) && index < param.Length ? param[index] : defaultValue;
    }
}
