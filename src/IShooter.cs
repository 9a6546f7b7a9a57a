using UnityEngine;

/// <summary>
/// What a Weapon asks of the character that holds it.
/// </summary>
public interface IShooter
{
    bool IsActuallyShooting(Weapon weapon);

    Vector3 ShootingTo();

    Transform GetMuzzle(Weapon weapon, int barrel);

    bool IsInCover();

    void OnWeaponShot();
}
