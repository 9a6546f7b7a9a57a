using UnityEngine;

/// <summary>
/// A gun on a character: fires at its data's rate while its owner is actually shooting, from the
/// owner's muzzle toward where the owner shoots, and deals the damage planned for the volley to
/// what each shot meets. A volley's first plan holds until it ends, and is spent from the owner's
/// plannedDamage when it is made. A weapon with a Launcher fires the launcher's rockets instead.
/// </summary>
public class Weapon : MonoBehaviour
{
    public WeaponData data;
    public float missionspecificAccuracyMod = 1;
    public float plannedDamage;
    private float _volleyDamage;
    private IShooter _owner;
    private bool _shooting;
    private float _nextShot;
    private int _barrel;

    private bool _planned;

    public void SetOwner(IShooter owner)
    {
        _owner = owner;
    }

    public void Plan(float damage)
    {
        if (_planned) return;
        _planned = true;
        plannedDamage = _volleyDamage = damage;
        var shooter = _owner as Character;
        if (shooter != null) shooter.plannedDamage -= damage;
    }

    public bool IsShooting()
    {
        return _shooting;
    }

    void Update()
    {
        if (_owner == null || !_owner.IsActuallyShooting(this))
        {
            if (_shooting) _planned = false;
            _shooting = false;
            return;
        }
        if (!_shooting)
        {
            _shooting = true;
            if (!_planned) _volleyDamage = 0;
            _nextShot = Time.time;
        }
        for (; _nextShot <= Time.time; _nextShot += 1 / data.rate)
        {
            Fire();
        }
    }

    private void Fire()
    {
        float damage;
        var launcher = GetComponent<Launcher>();
        if (launcher != null)
        {
            if (!launcher.Launch(out damage)) return;
        }
        else
        {
            damage = Mathf.Min(data.damage, _volleyDamage);
            if (damage <= 0) return;
            _volleyDamage -= damage;
        }
        var muzzle = _owner.GetMuzzle(this, _barrel++ % 2).position;
        var to = _owner.ShootingTo();
        // A less accurate shot strays further from the aim, by up to a tenth of the distance.
        var spread = Mathf.Clamp01(1 - data.accuracy * missionspecificAccuracyMod);
        to += Random.insideUnitSphere * (spread * 0.1f * Vector3.Distance(muzzle, to));
        _owner.OnWeaponShot();
        Hit(muzzle, to - muzzle, damage);
    }

    private void Hit(Vector3 from, Vector3 direction, float damage)
    {
        var shooter = _owner as Character;
        foreach (var hit in Physics.RaycastAll(from, direction, data.range, Const.MaskAllHitable))
        {
            if (shooter != null && hit.transform.root == shooter.transform) continue;
            var target = hit.transform;
            while (target != null && target.GetComponent<LODObject>() == null) target = target.parent;
            if (target != null)
            {
                target.GetComponent<LODObject>().character.Damage(new HitInfo
                {
                    damage = damage, killer = shooter, ammoType = data.ammoType,
                    hitObject = hit.collider.gameObject, hitPoint = hit.point, weakSpotDistance = data.weakSpotDistance
                });
            }
            return;
        }
    }
}
