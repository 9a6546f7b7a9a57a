using UnityEngine;

/// <summary>
/// A weapon's entry in the game data; Create makes the weapon from its prefab.
/// </summary>
public class WeaponData
{
    public enum AmmoType { Jacketed }

    public string name;
    public string prefab;
    public float damage;
    public float rate;
    public float accuracy = 1;
    public float range = 100;
    public float weakSpotDistance = 0.2f;
    public AmmoType ammoType;

    public Weapon Create()
    {
        var gameObject = (GameObject)Object.Instantiate(Resources.Load(prefab));
        gameObject.name = name;
        var weapon = gameObject.GetComponent<Weapon>();
        weapon.data = this;
        var launcher = gameObject.GetComponent<Launcher>();
        if (launcher != null) launcher.data = this;
        return weapon;
    }
}
