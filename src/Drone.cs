/*
 * Runs a flying enemy or allied drone as a state machine: it hovers between precomputed aerial
 * spots, periodically aims and fires from two muzzle weapons, and, when killed, falls and
 * explodes. PostInit builds a set of candidate places (from a DroneSpawn or generated around
 * covers), links places that can see each other within 15 units, and discards unlinked ones.
 * Waiting's update plans the next states, OnEnter picks a place or schedules damage, and the Alive
 * branch of OnUpdate steers, banks and wobbles toward the current place. OnLeave snapshots
 * velocity for falling and ends sniping, while allies fly away once out of enemies or after each
 * volley.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glu.SoundManager;
using UnityEngine;

/// <summary>
/// Implements IShooter so its weapons query muzzles, aim point and firing status back from this
/// character.
/// </summary>
public class Drone : Character, IShooter
{
    /// <summary>
    /// Base for every drone state; it passes a zero vector to Moving because the drone steers
    /// itself in OnUpdate.
    /// </summary>
    protected class Flying : Moving
    {
        public Flying() : base(Vector3.zero)
        {
        }
    }

    /// <summary>
    /// Travel to one place; a null Place tells OnEnter to choose one from the neighbour graph.
    /// </summary>
    protected class MovingToPlace : Flying
    {
        public Place place;

        public MovingToPlace(Place place)
        {
            this.place = place;
        }

        /// <summary>
        /// Wraps a bare position (a waypoint or fly-away point) in a place with no neighbours.
        /// </summary>
        public MovingToPlace(Vector3 position)
        {
            place = new Place {place = position};
        }
    }

    protected class Waiting : Flying
    {
    }

    protected class PreShoot : Flying
    {
    }

    protected class Shoot : Flying
    {
    }

    protected class PostShoot : Flying
    {
    }

    protected class Vanishing : Flying
    {
    }

    /// <summary>
    /// Node of the reachability graph; nearby holds places reachable in a straight sweep within 15
    /// units.
    /// </summary>
    protected class Place
    {
        public Vector3 place;
        public HashSet<Place> nearby = new HashSet<Place>();
    }

    /// <summary>
    /// Current scalar speed, eased in OnUpdate and copied to base.speed; also used to derive the
    /// fall velocity.
    /// </summary>
    private float speed;

    /// <summary>
    /// Multiplies data.dps when sizing the damage planned for each Shoot state.
    /// </summary>
    [NonSerialized]
    public float dpsFactor = 1.0F;

    protected Place place;

    /// <summary>
    /// Read in GiveWeapons, so it only takes effect if set before PostInit runs.
    /// </summary>
    [NonSerialized]
    public bool useSecondaryWeapon;

    private HashSet<Place> places;
    /// <summary>
    /// True once an enemy has fixed its aim point during PreShoot; cleared on each fresh PreShoot.
    /// </summary>
    private bool aimSaved;
    protected bool isShooting;
    protected Vector3 shootingTo;
    private GameObject muzzleLeft;
    private GameObject muzzleRight;
    private Weapon weaponLeft;
    private Weapon weaponRight;
    private Visual.Laser laser;

    /// <summary>
    /// Fall velocity, seeded when leaving MovingToPlace and integrated while not alive.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Allied target list, built lazily on the first Shoot; null until then, which keeps the
    /// fly-away check off.
    /// </summary>
    private List<Character> enemies;
    private bool collidedWithSomething;
    /// <summary>
    /// Rolling window of the last 10 per-frame accelerations used to tilt the hull.
    /// </summary>
    private readonly Queue<float> accelerations = new Queue<float>();
    private ISoundEffectInstance _iEngineSound;
    /// <summary>
    /// Set when an ally finishes PostShoot; consumed on the next update, which calls FlyAway.
    /// </summary>
    private bool _flyAway;
    private Collider _weakSpot;
    private int _weakSpotHits;
    private float _weakSpotDamageModifier = 1.0f;
    private bool _weakSpotIsExplosive;

    public Drone(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
    {
    }

    /// <summary>
    /// The movement type is set before base.Init so the base setup sees it; gravity is then zeroed
    /// because falling is integrated manually in OnUpdate.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        _movementType = MovementType.CharController;

        base.Init(newEnemyInfo);
        affectedByGravity = Vector3.zero;
        // Unsubscribed in Destroy, guarded by Main.Exists.
        Main.Instance.Events.onStageCompleted += OnStageCompleted;
        Util.SetParentAndReset(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(gameObject, "LocatorLaser"));
        // The effect handle is disposed by the using block, while the spawned instance lives on
        // until Destroy stops and disposes it.
        using (var soundEffect = SoundManager.Instance.GetEffect("drone_engine"))
        {
            if (soundEffect != null) _iEngineSound = soundEffect.SpawnInstance();
        }
        _headCollider = _capsuleCollider;
        _flyAway = false;
        PostInit();
    }

    /// <summary>
    /// Order matters: places must exist before reachability links them, and links must exist before
    /// unlinked places are pruned.
    /// </summary>
    protected override void PostInit()
    {
        base.PostInit();

        if (_iEngineSound != null) _iEngineSound.Play();

        places = new HashSet<Place>();
        Place defaultPlace = null;

        List<DronePlace> spawnData = null;
        // Spawn-provided places come from a copy, so the Place objects built here never alias the
        // spawn's data.
        if (enemyInfo.spawn is DroneSpawn)
        {
            spawnData = ((DroneSpawn)enemyInfo.spawn).GetAllDronePlacesCopy();
        }

        if (spawnData == null || spawnData.Count == 0)
        {
            defaultPlace = CalculatePlaces();
        }
        else
        {
            for (var i = 0; i < spawnData.Count; i++)
            {
                var p = new Place { place = spawnData[i].transform.position };
                places.Add(p);
                // The first spawn place flagged canBeFirst becomes the fallback; if none is
                // flagged, the fallback stays null.
                if (defaultPlace == null && spawnData[i].canBeFirst)
                {
                    defaultPlace = p;
                }
            }
        }

        CalculatePlacesReachability();
        RemoveUnlinkedPlaces(defaultPlace);

        GiveWeapons();

        SetEffects();
    }

    protected virtual void SetEffects()
    {
        Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "RotorLeft"), "DroneEngine02");
        Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "RotorRight"), "DroneEngine02");
        var se = Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "JetEngine"), "DroneEngine02");
        // Negating startSpeed makes the jet particles stream backward, unlike the two rotor
        // effects.
        se.particleSystem.startSpeed *= -1.0F;

        if (IsEnemy())
        {
            // Tier 1 or lower gives red, tiers 2 and 3 green, tier 4 and above blue.
            var color = data.tier > 1 ? (data.tier > 3 ? Color.blue : Color.green) : Color.red;
            laser = Visual.CreateLaser(gameObject, color, false);
            laser.barrel = Util.FindChildInHierarchy(gameObject, "LocatorLaser").transform;
        }
    }

    protected virtual void GiveWeapons()
    {
        var weaponName = "DroneGun";
        if (data.weapons != string.Empty)
        {
            var list = Util.HumanListToList(data.weapons);
            // Takes the second listed weapon only when useSecondaryWeapon is set and a second
            // entry exists; otherwise the first.
            weaponName = list[useSecondaryWeapon && list.Count > 1 ? 1 : 0];
        }
        muzzleLeft = Util.FindChildInHierarchy(gameObject, "MuzzleLeft");
        muzzleRight = Util.FindChildInHierarchy(gameObject, "MuzzleRight");
        // Both muzzles get their own weapon instance of the same kind, each owned by this drone.
        weaponLeft = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(weaponLeft.transform, muzzleLeft.transform);
        weaponLeft.SetOwner(this);
        weaponRight = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(weaponRight.transform, muzzleRight.transform);
        weaponRight.SetOwner(this);
    }

    protected virtual Place CalculatePlaces()
    {
        // Allied drones shift every cover point 4 units along the fighting direction.
        var covers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Player)
            .Select(c => c.inside.position + (!IsFriend() ? Vector3.zero : 4.0F * Scene.Mission.FightingDir())).ToList();
        // Spread radius around each cover and the minimum spacing between spots: 5 and 2 for
        // enemies, 3 and 1.5 otherwise.
        var range = IsEnemy() ? 5.0F : 3.0F;
        var tooCloseRange = IsEnemy() ? 2.0F : 1.5F;
        // Candidate spots are generated until there are 80, spread around shuffled covers and
        // lifted 2.5 to 4.5 units (2 to 2.5 for friends).
        while (places.Count() < 80)
        {
            covers.Shuffle();
            foreach (var c in covers)
            {
                if (places.Count() >= 80) break;
                var p = new Place();
                var start = 2.5F;
                var end = 4.5F;
                if (IsFriend())
                {
                    start = 2.0F;
                    end = 2.5F;
                }
                p.place = c + Vector3.up * Util.Range(start, end) + Util.RandomInCircle() * Util.Range(0.0F, range);
                places.Add(p);
            }
        }
        // Taken before the pruning below, so it is only used by RemoveUnlinkedPlaces when nothing
        // survives.
        var defaultPlace = places.First();
        // Iterates a snapshot but tests the live set, so of two spots closer than tooCloseRange
        // only the first visited is removed and the other survives.
        foreach (var p in new HashSet<Place>(places))
        {
            if (places.Any(c => c != p && Vector3.Distance(c.place, p.place) < tooCloseRange))
            {
                places.Remove(p);
            }
        }

        if (IsEnemy())
        {
            var playerCovers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission.CoverFilter.Player);
            // Enemy spots within 4 units horizontally of any player cover are dropped (squared
            // distance under 16).
            places = Util.ToHashSet(places.Where(c => !playerCovers.Any(cover => (c.place - cover.inside.position).ZeroY().sqrMagnitude < 16.0F)));
        }

        places = Util.ToHashSet(places.Where(c => IsWithinShooting(c)));

        var fireTargets = IsEnemy()
            ? Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission.CoverFilter.Player).Select(c => c.inside.position + 1.0F * Vector3.up).ToList()
            : new List<Vector3> {Scene.Mission.FightingPos(Mission.CoverFilter.Enemy)};
        // A spot is kept only if a 0.1-radius sweep from it toward 60% of the way to every fire
        // target is unobstructed.
        places = Util.ToHashSet(places.Where(c => fireTargets.All(
            f => !Util.AnyObstaclesSphere(Vector3.Lerp(c.place, f, 0.6F), c.place, 0.1F))));

        // Caps the set at 40 spots, taken in the hash set's enumeration order.
        places = Util.ToHashSet(places.Take(40));

        return defaultPlace;
    }

    private void CalculatePlacesReachability()
    {
        // The sweep radius is the largest of any child collider's extent length, the capsule
        // radius and half its height, so links only exist where the whole drone fits.
        var extent = gameObject.GetComponentsInChildren<Collider>().Select(c => c.bounds.extents.magnitude).Max();
        var radius = 1.0F * Mathf.Max(extent, _capsuleCollider.radius, _capsuleCollider.height / 2.0F);
        places.ToList().ForEach(c =>
        {
            c.nearby = Util.ToHashSet(places.Where(cc => cc != c && Vector3.Distance(c.place, cc.place) < 15.0F
            && !Util.AnyObstaclesSphere(c.place, cc.place, radius)));
        });
    }

    private void RemoveUnlinkedPlaces(Place defaultPlace)
    {
        // Keeps the unfiltered set for the fallback below.
        var allPlaces = places;
        places = Util.ToHashSet(places.Where(c => c.nearby.Any()));
        if (!places.Any())
        {
            HdDebug.Error("all drone's places are bad");
            // If no place has a neighbour, a single random place is kept, or the default place
            // when the set was empty, so places never ends up empty.
            places = allPlaces.Any() ? new HashSet<Place> { allPlaces.RandomFrom() } : new HashSet<Place> { defaultPlace };
        }
        else
        {
            // Trims each neighbour set to survivors so OnEnter never picks a removed place.
            places.ToList().ForEach(c => c.nearby.RemoveWhere(n => !places.Contains(n)));
        }
    }

    public override void Destroy()
    {
        if (_iEngineSound != null)
        {
            _iEngineSound.Stop();
            _iEngineSound.Dispose();
        }
        if (Main.Exists) Main.Instance.Events.onStageCompleted -= OnStageCompleted;
        base.Destroy();
    }

    protected override CharState Specify(CharState state)
    {
        // Exact type match: only a plain Staying becomes Waiting, so subclasses of Staying pass
        // through to the base.
        if (state.GetType() == typeof(Staying))
        {
            return new Waiting();
        }
        return base.Specify(state);
    }

    protected override void OnEnter(CharState state)
    {
        var movingToPlace = state as MovingToPlace;
        if (movingToPlace != null)
        {
            if (movingToPlace.place != null)
            {
                place = movingToPlace.place;
            }
            else
            {
                // Choices come from the current place's neighbours, falling back to every place
                // when there is no current place or it has no neighbours.
                IEnumerable<Place> nearest = place != null && place.nearby.Any() ? place.nearby : places;
                // With the "close" mod, candidates are narrowed to those no farther from the
                // player's fighting position than their centroid; e.g. centroid 20 units away
                // keeps only spots at 20 or less, unless none qualify.
                if (IsEnemy() && data.HasMod("close"))
                {
                    var center = Util.VectorsAverage(nearest, p => p.place);
                    var pos = Scene.Mission.FightingPos(Mission.CoverFilter.Player);
                    var closer = nearest.Where(p => Vector3.Distance(p.place, pos) <= Vector3.Distance(center, pos));
                    if (closer.Any())
                    {
                        nearest = closer;
                    }
                }
                place = nearest.RandomFrom();
            }
        }
        // Interrupted PreShoots keep their saved aim and do not re-register sniping; StopSnipering
        // in OnLeave balances this call.
        if (state is PreShoot && !state.interrupted)
        {
            aimSaved = false;
            if (!IsFriend())
            {
                Scene.Hive.StartSnipering(this, state.duration);
            }
        }
        if (state is Shoot)
        {
            if (IsFriend() && enemies == null)
            {
                // Shuffles, then sorts by key 1 for bosses and 100 for others in descending order,
                // so non-bosses come first in random order and bosses last.
                enemies = Scene.Enemies.CloneAsShuffledList().OrderByDescending(e => e.IsBoss() ? 1 : 100).ToList();
            }
            var dmg = plannedDamage;
            float attackDuration;
            // The first Shoot budgets a fixed 3.0 plus the lead-in times; later ones also count
            // the previous cycle's post-shoot, after-shoot and covered time.
            if (states.xhistory.FirstOfType<Shoot, FullState>() == null)
            {
                attackDuration = 3.0F + data.tBeforeShoot + data.tPreShoot * (1.0F + Scene.Mission.PreShootTimeMod()) + data.tShoot;
            }
            else
            {
                attackDuration = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot +
                    data.tPreShoot * (1.0F + Scene.Mission.PreShootTimeMod()) + data.tShoot;
            }
            // For example dps 10, factor 1 and duration 5 give 50 expected; raw damage is then the
            // planned damage capped at 25.
            var expectedDamage = data.dps * dpsFactor * attackDuration;
            var rawDamage = Mathf.Min(expectedDamage * 0.5F, dmg);
            PlanShooting(expectedDamage, rawDamage, weaponLeft, weaponRight);
        }
        if (state is Dying)
        {
            foreach (var p in flares)
            {
                UnityEngine.Object.Destroy(p.Key.gameObject);
            }
            flares.Clear();
            // Each rotor still attached is detached and thrown as a physics body: the drone's
            // velocity plus a 5-unit kick tilted up to 90 degrees from vertical at a random
            // heading, removed when its 3.0 MiniScript charge ends.
            new List<string> { "RotorLeft", "RotorRight" }.ForEach(r =>
            {
                var go = Util.FindChildInHierarchy(gameObject, r);
                if (go != null)
                {
                    Util.SetParent(go, null);
                    go.AddComponent<MiniScript>().Charge(3.0F, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
                    var rigidbody = go.AddComponent<Rigidbody>();
                    rigidbody.mass = 30;
                    rigidbody.drag = 0.1F;
                    rigidbody.angularDrag = 2.0F;
                    go.AddComponent<SphereCollider>();
                    go.layer = Const.LayerRagdoll;
                    rigidbody.velocity = velocity + Quaternion.Euler(Util.Range(0.0F, 90.0F), Util.PlusMinus(180.0F), 0.0F) * Vector3.up * 5.0F;
                    rigidbody.angularVelocity = 180.0F * UnityEngine.Random.insideUnitSphere;
                }
            });
            // Releases the spawn slot at the start of dying so another drone may use it.
            MarkSpawnAsFree();
        }
        if (state is Dead)
        {
            var frame = Util.FindChildInHierarchy(gameObject, "Frame");
            Util.SetParent(Util.AttachInstantiated(frame, "FxExplosion03",
                frame.transform.position, Quaternion.LookRotation(Vector3.up)), null).AddComponent<MiniScript>().Charge(3.0F, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
            Scene.Camera.Flinch(0.2F, new Vector3(Util.Range(-1.0F, 1.0F), Util.Range(-5.0F, 5.0F), 0.0F));
            // The predicate passed here selects characters for which IsEnemy holds.
            Util.ExplosionDealsDamage(10.0F, 0.0F, 0.1F, WeaponData.AmmoType.Jacketed,
                Center(), 3.0F, 0.0F, this, null, 100.0F, c => c.IsEnemy(), null);
        }
        // Vanishing is the last step of FlyAway; it frees the spawn and removes the object at
        // once.
        if (state is Vanishing)
        {
            MarkSpawnAsFree();
            UnityEngine.Object.Destroy(gameObject);
        }
        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        if (states == null) return;
        if (_iEngineSound != null)
        {
            _iEngineSound.position = transform.position;
        }
        if (laser != null)
        {
            // The laser shows only during the firing phases with a target, fading in over PreShoot
            // progress, full in Shoot and fading out over PostShoot.
            Visual.UpdateLaser(laser,
                (state is PreShoot || state is Shoot || state is PostShoot) && GetTarget() != null,
                state is PreShoot ? state.progress : (state is PostShoot ? 1.0F - state.progress : 1.0F), shootingTo);
        }
        if (state is Waiting)
        {
            // Waiting re-plans when the drone has no place yet or the Waiting carries no duration.
            if (place == null || state.duration == 0.0F)
            {
                // First flight follows every spawn waypoint in order, then ends with a null
                // MovingToPlace that picks a graph place.
                if (place == null && enemyInfo.spawn.waypoints.Count > 0)
                {
                    foreach (var pos in enemyInfo.spawn.waypoints)
                    {
                        states.Plan(new MovingToPlace(pos));
                    }
                    states.Plan(new MovingToPlace(null));
                }
                else if (!(states.xhistory.FirstOrDefault() is MovingToPlace))
                {
                    if (place == null || Util.Chance(data.recoverChance))
                    {
                        states.Plan(new MovingToPlace(null));
                    }
                }
                else
                {
                    // Just arrived: a full attack cycle with randomized durations is planned only
                    // for allies or the "rage" mod; a covered Waiting is always planned.
                    var preShoot = new PreShoot();
                    preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1.0F + Scene.Mission.PreShootTimeMod());
                    var shoot = new Shoot();
                    shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                    var postShoot = new PostShoot();
                    postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
                    var waiting = new Waiting();
                    waiting.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
                    if (IsFriend() || data.HasMod("rage")) states.Plan(new FullState[] { preShoot, shoot, postShoot });
                    states.Plan(waiting);
                }
                states.Done();
                return;
            }
        }
        // A move whose duration exceeds 7 is abandoned for Staying, which Specify turns into
        // Waiting.
        if (state is MovingToPlace && state.duration > 7.0F)
        {
            states.Change(new Staying());
            return;
        }
        if (state is Alive)
        {
            // Per-instance hover pattern from the hash code: hash 3 gives rnd 2031 % 100 / 100 =
            // 0.31 and, being odd, period -10 * 1.217 = -12.17.
            var rnd = Mathf.Abs(GetHashCode()) * 677 % 100 / 100.0F;
            var period = 10 * (Mathf.Abs(GetHashCode()) % 2 == 0 ? 1 : -1) * (1.0F + rnd * 0.7F);
            var alpha = Time.time / period * 2 * UnityEngine.Mathf.PI;
            var beta = rnd * 2 * UnityEngine.Mathf.PI;
            // Outside moves the target gets a figure-eight offset (0.5 wide, 0.25 tall) in the
            // drone's facing frame, faded in over one unit of time after the last move ended.
            var pos = place.place + (!(state is MovingToPlace) ? Quaternion.FromToRotation(Vector3.forward, transform.forward) *
                (Mathf.Clamp01((Time.time - states.xhistory.FirstOfType<MovingToPlace, FullState>().endTime)/1.0F) * new Vector3(0.5F * Mathf.Cos(alpha + beta), 0.25F * Mathf.Sin(2 * alpha + beta), 0.0F)) : Vector3.zero);
            Debug.DrawLine(transform.position, pos, Color.green);
            var diff = pos - transform.position;
            direction = diff.normalized;
            // Arrival is made sharper (0.3) when another move is queued after the current state.
            var distToTarget = states.xplan.Skip(1).FirstOrDefault() is MovingToPlace ? 0.3F : 0.5F;
            var far = diff.magnitude > 3.0F;
            var r = speed;
            if (far)
            {
                // Beyond 3 units the speed ramps toward 9 at 6 per second; closer in, it jumps to
                // distance divided by distToTarget, e.g. 1.5 / 0.5 = 3.
                speed = Mathf.MoveTowards(speed, 9.0F, 6.0F * Time.deltaTime);
            }
            else
            {
                speed = Mathf.MoveTowards(speed, diff.magnitude / distToTarget, float.MaxValue);
                // A move completes within 0.05 units of the place.
                if (diff.magnitude <= 0.05F && state is MovingToPlace)
                {
                    states.Done();
                    return;
                }
            }
            base.speed = speed;
            var a = speed - r;
            accelerations.Enqueue(a / Time.deltaTime);
            if (accelerations.Count > 10) accelerations.Dequeue();

            // Enemies with a saved aim keep pointing at shootingTo during the firing phases rather
            // than the live target.
            var desiredAimDir = (AimTo() - pos + Height() * Vector3.up).normalized;
            if (state is PreShoot || state is Shoot || state is PostShoot)
            {
                if (aimSaved)
                {
                    desiredAimDir = (shootingTo - pos + Height() * Vector3.up).normalized;
                }
            }
            var lookFwd = far ? diff.normalized : desiredAimDir;
            Debug.DrawRay(transform.position, Quaternion.LookRotation(lookFwd) * Vector3.forward, Color.red);
            var localUp = Vector3.up;
            // Average acceleration divided by 6, clamped to -1..1, tilts the up vector along the
            // horizontal heading; an average of 3 leans it 0.75 forward.
            var accelDir = this.direction.ZeroY().normalized * Mathf.Clamp(accelerations.Average() / 6.0F / 1.0F, -1.0F, 1.0F);
            Debug.DrawRay(transform.position, accelDir, Color.magenta);
            localUp = localUp + 1.5F * accelDir;
            Debug.DrawRay(transform.position, localUp, Color.white);
            // Rotating the tilted up 90 degrees about up cross forward yields a forward
            // perpendicular to it, so the hull banks while still facing lookFwd.
            var lookRot = Quaternion.LookRotation(Quaternion.AngleAxis(90, Vector3.Cross(localUp, lookFwd)) * localUp, localUp);
            Debug.DrawRay(transform.position, lookRot * Vector3.forward, Color.black);

            var m = 9.0F;
            // Idle wobble of up to 9 degrees on pitch and roll at two unrelated frequencies.
            var qz = (Quaternion.Euler(m * Mathf.Sin(5.0F * Time.time / 1.5f + Mathf.PI/2), 0.0f, m * Mathf.Cos(4.0F * Time.time / 1.5f)));
            Debug.DrawLine(transform.position, transform.position + qz * transform.forward, Color.gray);

            var rotSpeed = !(state is MovingToPlace) ? 45 : 90;
            // Below speed 0.1 the pitch comes from the untilted look direction; the turn rate is
            // 90 per second while moving and 45 otherwise.
            transform.rotation = Util.MoveTowards(transform.rotation, qz *
                Quaternion.Euler(!(speed < 0.1f) ? lookRot.eulerAngles.x : Quaternion.LookRotation(lookFwd).eulerAngles.x,
                Quaternion.LookRotation(lookFwd).eulerAngles.y,
                lookRot.eulerAngles.z),
                rotSpeed * Time.deltaTime);

            // Rotor spin grows with speed: 90 at rest, 1710 at the top speed of 9.
            var wheelSpeed = 90.0F + 180.0F * speed;
            var rl = Util.FindChildInHierarchy(gameObject, "RotorLeft");
            if (rl != null)
            {
                rl.transform.Rotate(Vector3.forward, wheelSpeed * Time.deltaTime);
            }
            var rr = Util.FindChildInHierarchy(gameObject, "RotorRight");
            if (rr != null)
            {
                rr.transform.Rotate(Vector3.forward, wheelSpeed * Time.deltaTime);
            }
        }

        Func<Character, bool> filter = c => Scene.FilterChar(c);

        // Drops targets that no longer pass Scene.FilterChar, so an emptied list triggers the
        // fly-away check.
        if (enemies != null && enemies.Any(e => !filter(e)))
        {
            enemies = enemies.Where(e => filter(e)).ToList();
        }
        if ((state is PreShoot || state is Shoot || state is PostShoot || state is Waiting) && state.progress >= 1.0F)
        {
            states.Done();
            return;
        }
        // Requires a built, now empty list and no Vanishing already planned, so FlyAway is not
        // re-issued each frame.
        if (IsFriend() && state is Alive && enemies != null && !enemies.Any() && states.xplan.FirstOfType<Vanishing, FullState>() == null)
        {
            FlyAway();
            return;
        }
        // Dying ends early once the controller reports a hit.
        if (state is Dying && collidedWithSomething)
        {
            states.Done();
            collidedWithSomething = false;
            return;
        }

        if (state is NotAlive)
        {
            if (state is Dying)
            {
                transform.rotation = Quaternion.AngleAxis(Time.deltaTime * 45.0F,
                    Util.InCircle((Util.ZeroY(transform.position).magnitude / 0.5F) % 360.0F)) * transform.rotation;
            }
            _capsuleCollider.enabled = true;
            // Falling uses a fifth of normal gravity on the velocity seeded in OnLeave.
            velocity += 0.2F * Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
        if (state is PreShoot || state is Shoot || state is PostShoot)
        {
            var shootingAt = GetTarget();
            isShooting = state is Shoot && shootingAt != null;
            if (IsEnemy())
            {
                // Enemies lock the aim point during PreShoot; a human target out of any cover
                // zeroes the PreShoot duration to cut the wind-up short.
                if (state is PreShoot)
                {
                    shootingTo = AimTo();
                    aimSaved = true;
                }
                if (state is PreShoot && aimSaved && shootingAt is Human && !(shootingAt as Human).IsInCoverAny())
                {
                    state.duration = 0.0F;
                }
            }
            else
            {
                shootingTo = AimTo();
            }
        }
        else
        {
            isShooting = false;
        }
        // Deferred from OnLeave so the state change happens inside an update.
        if (_flyAway)
        {
            FlyAway();
            return;
        }
        base.OnUpdate(state);
    }

    protected override void OnDyingEffectsHandler()
    {
        Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "Frame"), "FxExplosion01").AddComponent<MiniScript>().Charge(3.0F, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
        Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "Frame"), "DroneDying");
    }

    protected override void OnLeave(CharState state)
    {
        if (state is MovingToPlace)
        {
            velocity = speed * direction;
            // A zero velocity is replaced by a random in-circle vector so the fall never starts
            // motionless.
            velocity = velocity.magnitude != 0.0F ? velocity : 1.0F * Util.RandomInCircle();
        }
        isShooting = false;
        if (state is PreShoot)
        {
            Scene.Hive.StopSnipering(this);
        }
        if (state is PostShoot && IsFriend())
        {
            _flyAway = true;
        }
        base.OnLeave(state);
    }

    private Vector3 AimTo()
    {
        var target = GetTarget();
        // Chickens are aimed at the eyes, others at the centre; without a target, the opposing
        // side's fighting position raised 0.9.
        if (target != null) return target is Chicken ? target.Eyes() : target.Center();
        return Scene.Mission.FightingPos(IsEnemy() ? Mission.CoverFilter.Player : Mission.CoverFilter.Enemy) + Vector3.up * 0.9f;
    }

    private Character GetTarget()
    {
        return IsEnemy() ? Hive.GetTarget(this) : (enemies == null ? null : enemies.FirstOrDefault());
    }

    public virtual void OnWeaponShot()
    {
    }

    public bool IsActuallyShooting(Weapon weapon)
    {
        return isShooting;
    }

    public Vector3 ShootingTo()
    {
        return shootingTo;
    }

    /// <summary>
    /// Any weapon other than the left one gets the right muzzle; barrel is not used.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return (weapon == weaponLeft ? muzzleLeft : muzzleRight).transform;
    }

    public bool IsInCover()
    {
        return false;
    }

    public bool IsMovingToPlace()
    {
        return state is MovingToPlace;
    }

    protected override void OnHurt()
    {
        // "dodge" needs the drone not to be moving, "superdodge" works at any time; each is
        // rate-limited by Util.ChancePerTime under its own key.
        if ((data.HasMod("dodge") && !(state is MovingToPlace) && Util.ChancePerTime(data.GetParam("dodge", 0, 100.0F), this, "dodge", 1.0F)) ||
            (data.HasMod("superdodge") && Util.ChancePerTime(data.GetParam("superdodge", 0, 100.0F), this, "superdodge", 1.0F)))
        {
            states.Change(new Waiting());
        }
        base.OnHurt();
    }

    public override void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Collisions with obstacle or hittable layers are ignored from then on, letting the
        // controller pass through them.
        if ((1 << hit.collider.gameObject.layer & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)
        {
            Physics.IgnoreCollision(_capsuleCollider, hit.collider);
        }
        if (state is Dying)
        {
            collidedWithSomething = true;
        }
    }

    private void OnStageCompleted(int stage)
    {
        if (IsFriend()) FlyAway();
    }

    private bool IsWithinShooting(Place place)
    {
        // Allies may use any place.
        if (IsFriend()) return true;
        var offset = 1.5F * Vector3.up;
        // A place must fit every player cover: its direction from the cover's outside point,
        // raised 1.5, must lie within the cover's yaw limits and within the camera's pitch range
        // narrowed by 5 degrees each side.
        foreach (var cover in Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission.CoverFilter.Player))
        {
            var pCover = (PlayerCover)cover;
            var diff =
                Quaternion.FromToRotation(Quaternion.Euler(0.0F, pCover.angleConstraintDirection, 0.0F) * pCover.outside.forward,
                place.place - (pCover.outside.position + offset));
            var cons = pCover.GetAngleYConstraints();
            var lowerRot = Quaternion.Euler(0.0F, cons.x, 0.0F);
            var higherRot = Quaternion.Euler(0.0F, cons.y, 0.0F);
            if (Util.NormAngle((diff * Quaternion.Inverse(lowerRot)).eulerAngles.y) < 0.0F)
            {
                return false;
            }
            if (Util.NormAngle((diff * Quaternion.Inverse(higherRot)).eulerAngles.y) > 0.0F)
            {
                return false;
            }
            var lowerRotPitch = Quaternion.Euler(Scene.Camera.minPitchAngle.Min() + 5.0F, 0.0F, 0.0F);
            var higherRotPitch = Quaternion.Euler(Scene.Camera.maxPitchAngle.Max() - 5.0F, 0.0F, 0.0F);
            if (Util.NormAngle((diff * Quaternion.Inverse(lowerRotPitch)).eulerAngles.x) < 0.0F)
            {
                return false;
            }
            if (Util.NormAngle((diff * Quaternion.Inverse(higherRotPitch)).eulerAngles.x) > 0.0F)
            {
                return false;
            }
        }
        return true;
    }

    protected void MarkSpawnAsFree()
    {
        if (enemyInfo.spawn is DroneSpawn)
        {
            Scene.Hive.FreeDroneSpawn(enemyInfo.spawn as DroneSpawn);
        }
    }

    public override void OnDrawGizmos()
    {
        if (!Application.isPlaying) return;
        // Gizmos are drawn only for generated places, not spawn-supplied ones.
        if (places != null && !(enemyInfo.spawn is DroneSpawn))
        {
            Gizmos.color = Color.blue;
            places.ToList().ForEach(c =>
            {
                Gizmos.DrawSphere(c.place, 0.2F);
                c.nearby.ToList().ForEach(n =>
                {
                    Gizmos.DrawLine(c.place, n.place);
                });
            });
        }
        base.OnDrawGizmos();
    }

    private void FlyAway()
    {
        _flyAway = false;
        // The exit point lies 4 units behind the player's fighting position along the fighting
        // direction and 2 up.
        var offset = -4.0F * Scene.Mission.FightingDir() + 2.0F * Vector3.up;
        var to = Scene.Mission.FightingPos(Mission.CoverFilter.Player) + offset;

        states.Change(new MovingToPlace(to), new Vanishing());
    }

    protected override float GetDyingDuration()
    {
        return 5.0F;
    }

    public bool WillShoot()
    {
        // True if a Shoot is still planned or is the most recent history entry.
        return states.xplan.FirstOfType<Shoot, FullState>() != null || states.xhistory.Take(1).FirstOfType<Shoot, FullState>() != null;
    }

    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        // Only the first scan sets the weak spot, taken from the first BoxCollider found in the
        // children.
        if (IsScanned()) return;
        _weakSpot = gameObject.GetComponentInChildren<BoxCollider>();
        _weakSpotDamageModifier = damageModifier;
        if (scanExplosivePoints && Util.Chance(15.0F))
        {
            _weakSpotIsExplosive = true;
        }
        base.Scan(damageModifier, scanExplosivePoints);
    }

    public override Collider GetWeakSpot()
    {
        return _weakSpot;
    }

    public override int GetWeakSpotHits()
    {
        return _weakSpotHits;
    }

    public override bool WeakSpotIsExplosive()
    {
        return _weakSpotIsExplosive;
    }

    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        // Non-aggressive drones take no damage at all.
        if (IsNonAggressive()) return 0.0f;
        if (info is HitInfo)
        {
            var hitInfo = (HitInfo)info;
            if (hitInfo.hitObject)
            {
                // A weak-spot hit scales damage by the scan modifier, counts the hit here and in
                // mission statistics, and plays feedback before base processing.
                if (IsWeakSpotHit(_weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance))
                {
                    damage *= _weakSpotDamageModifier;
                    ++_weakSpotHits;
                    Main.Instance.Statistics.missionStatistics.weakSpotHits++;
                    Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
                    if (_status != null) _status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Singleton<HdLocalizationManager>.Instance.Localize("loc_critical_hit"));
                }
            }
        }
        return base.ModifyDamage(damage, info);
    }
}
