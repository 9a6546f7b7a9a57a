/// <summary>
/// A blow to a character: how much, from whom, and whether it stuns (an EMP hit) and for how long.
/// </summary>
public class DamageInfo
{
    public float damage;
    public Character killer;
    public WeaponData.AmmoType ammoType;
    public bool stunned;
    public float stunTime;
}
