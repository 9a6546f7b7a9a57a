using UnityEngine;

/// <summary>
/// The rocket launcher beside a Weapon: it fires the rockets it has been given, each dealing the
/// data's damage times damageMod.
/// </summary>
public class Launcher : MonoBehaviour
{
    public WeaponData data;
    public int launches;
    public float damageMod = 1;

    public bool Launch(out float damage)
    {
        damage = data.damage * damageMod;
        if (launches <= 0) return false;
        launches--;
        return true;
    }
}
