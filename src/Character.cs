/*
 * Holds a character's health, damage and a state machine: States keeps the current FullState, a
 * queue of planned states and a history capped at 32, and it calls the Specify, OnEnter and
 * OnLeave hooks that subclasses override. Hive.Update calls Update each frame, which runs OnUpdate
 * on the current state and then advances that state's time. OnUpdate ends Dying once its progress
 * reaches 1, moves by CharacterController, or in AgentAnimator mode turns and walks toward a
 * Moving target. Damage passes through ModifyDamage and OnHurt, and Die replaces the plan with
 * Dying then Dead. Init must run before Update, because it sets data and creates states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base of the enemies and of the player: a state machine over FullStates, health and damage,
/// movement by character controller or by walking as the animation would, and the weak spot.
/// </summary>
public class Character
{
    public enum MovementType { CharController, AgentAnimator }

    public class CharState
    {
        /// <summary>
        /// Null means the state has no fixed duration.
        /// </summary>
        private float? _duration;
        public float time;
        public float endTime;
        public bool interrupted;

        /// <summary>
        /// A state given no duration is open-ended: its duration reads as the time it has lasted.
        /// </summary>
        public float duration
        {
            get { return _duration ?? time; }
            set { _duration = value; }
        }

        public float progress
        {
            // Example: a Dying with duration 1 gives 0.5 after half a second; a duration of zero
            // or less gives 1, so the state counts as finished.
            get { return duration > 0 ? time / duration : 1; }
        }
    }

    public class FullState : CharState
    {
    }

    public class Alive : FullState
    {
    }

    public class NotAlive : FullState
    {
    }

    public class Staying : Alive
    {
    }

    public class Moving : Alive
    {
        public Vector3 target;

        public Moving(Vector3 to)
        {
            target = to;
        }
    }

    public class Dying : NotAlive
    {
    }

    public class Dead : NotAlive
    {
    }

    /// <summary>
    /// The current state, the plan that follows it and the finished states. The first state is
    /// entered while the owner's states field is still unset.
    /// </summary>
    public class States
    {
        /// <summary>
        /// The newest entry comes first; older ones drop off past this count.
        /// </summary>
        private const int HistoryLength = 32;
        private readonly Character _owner;
        private readonly List<FullState> _plan = new List<FullState>();
        private readonly List<FullState> _history = new List<FullState>();

        public FullState current { get; private set; }

        public States(Character owner, FullState first)
        {
            _owner = owner;
            _plan.Add(first);
            EnterNext();
        }

        public IEnumerable<FullState> xhistory
        {
            get { return _history; }
        }

        public IEnumerable<FullState> xplan
        {
            // The current state comes first, then the queue; nothing is removed.
            get { return new[] { current }.Concat(_plan); }
        }

        /// <summary>
        /// Appends after whatever is already queued.
        /// </summary>
        public void Plan(params FullState[] states)
        {
            _plan.AddRange(states);
        }

        /// <summary>
        /// The current state goes to history with its end time, then the next planned state, or a
        /// new Staying, is entered.
        /// </summary>
        public void Done()
        {
            Leave();
            EnterNext();
        }

        /// <summary>
        /// Discards the queued plan before finishing the current state.
        /// </summary>
        public void Change(params FullState[] states)
        {
            _plan.Clear();
            _plan.AddRange(states);
            Done();
        }

        /// <summary>
        /// The current state is neither put in history nor given an endTime; it is marked and
        /// requeued after the new states with its time kept. Example: Moving interrupted by Staying
        /// leaves the plan as Staying, Moving, then the rest; OnLeave runs for Moving now, and
        /// OnEnter runs for it again when it resumes.
        /// </summary>
        public void Interrupt(params FullState[] states)
        {
            var interrupted = current;
            interrupted.interrupted = true;
            _owner.OnLeave(interrupted);
            _plan.InsertRange(0, states.Concat(new[] { interrupted }));
            EnterNext();
        }

        private void Leave()
        {
            var left = current;
            left.endTime = Time.time;
            _owner.OnLeave(left);
            _history.Insert(0, left);
            // After the insert the count can reach 33, so the oldest entry, at index 32, is
            // removed.
            if (_history.Count > HistoryLength) _history.RemoveAt(HistoryLength);
        }

        private void EnterNext()
        {
            FullState next;
            if (_plan.Count > 0)
            {
                next = _plan[0];
                _plan.RemoveAt(0);
            }
            else
            {
                // An empty plan falls back to Staying, so current is never null once constructed.
                next = new Staying();
            }
            // Specify may swap in another state; its result must be a FullState, or the cast
            // throws.
            current = (FullState)_owner.Specify(next);
            _owner.OnEnter(current);
        }
    }

    public readonly GameObject gameObject;
    public readonly Transform transform;
    public CharacterData data;
    public Hive.EnemyInfo enemyInfo;
    public States states;
    public float health;
    /// <summary>
    /// Hive.Update adds data.dps per second to this while the character is alive.
    /// </summary>
    public float plannedDamage;
    public DamageInfo lastDamageInfo;
    public bool isNonAggressive;
    public bool isInvulnerable;
    /// <summary>
    /// Hive.GetTarget uses this as the chance of aiming at a living friend rather than the player.
    /// </summary>
    public float mTargetOverrridePercentage;
    public readonly Dictionary<LensFlare, float> flares = new Dictionary<LensFlare, float>();

    protected CapsuleCollider _capsuleCollider;
    protected Collider _headCollider;
    protected CharacterController _controller;
    protected MovementType _movementType = MovementType.CharController;
    /// <summary>
    /// Added as a constant velocity on each controller move; it does not build up over time.
    /// </summary>
    protected Vector3 affectedByGravity = Physics.gravity;
    protected Vector3 direction;
    protected float speed;
    protected Status _status;
    protected Animator _animator;
    protected AnimatorHelper _animatorHelper;
    protected float _animatorAngle;
    /// <summary>
    /// In degrees per second.
    /// </summary>
    protected float _rotationSpeed = 180;
    protected float _minDistanceToReachPoint = 0.5f;
    protected bool _isRotatedByAnimation;
    protected float _minAbsAngleToAutorotate = 30;
    private bool _scanned;

    public Character(GameObject gameObject, LODObject characterPoolObject)
    {
        this.gameObject = gameObject;
        transform = gameObject.transform;
        characterPoolObject.character = this;
        _animator = gameObject.GetComponentInChildren<Animator>();
        // The helper stays null without an animator; Update checks _animator before using it.
        if (_animator != null) _animatorHelper = new AnimatorHelper(_animator);
    }

    public FullState state
    {
        get { return states == null ? null : states.current; }
    }

    public CharacterData CharacterData
    {
        get { return data; }
    }

    public Scene Scene
    {
        get { return Singleton<MissionManager>.Instance.CurrentSceneInfo; }
    }

    public virtual void Init(Hive.EnemyInfo newEnemyInfo)
    {
        enemyInfo = newEnemyInfo;
        // The indexer throws if no character data has this enemy name.
        data = Main.Instance.Data.characters[newEnemyInfo.enemy];
        health = data.health;
        isNonAggressive = newEnemyInfo.nonAggressive;
        _capsuleCollider = gameObject.GetComponent<CapsuleCollider>();
        _headCollider = _capsuleCollider;
        _controller = gameObject.GetComponent<CharacterController>();
        _status = new Status();
        // Until this runs, state is null and Update throws when it adds time to it.
        states = new States(this, new Staying());
    }

    /// <summary>
    /// Lights a lamp glow at every LampGlowPos that the subclass has made by now.
    /// </summary>
    protected virtual void PostInit()
    {
        foreach (var glow in Util.FindCustomChildren(gameObject, o => o.name == "LampGlowPos"))
        {
            var flare = glow.AddComponent<LensFlare>();
            flare.color = Color.red;
            // The chained assignment lights the flare at brightness 1 and records that value for
            // it.
            flares[flare] = flare.brightness = 1;
        }
    }

    public virtual void Destroy()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Runs one frame of the current state; the Hive calls it.
    /// </summary>
    public void Update()
    {
        // The state is captured before OnUpdate, so the frame's time goes to the state that ran,
        // even if OnUpdate moved on; a newly entered state starts at time 0.
        var current = state;
        OnUpdate(current);
        current.time += Time.deltaTime;
        // This is reported on every frame the transition lasts, not only the first.
        if (_animator != null && _animator.IsInTransition(_animatorHelper.baseLayerIndex))
        {
            OnBaseLayerTransitionStarted(_animator.GetAnimatorTransitionInfo(_animatorHelper.baseLayerIndex));
        }
    }

    protected virtual CharState Specify(CharState state)
    {
        return state;
    }

    protected virtual void OnEnter(CharState state)
    {
        if (state is Dying) OnDyingEffectsHandler();
    }

    protected virtual void OnUpdate(CharState state)
    {
        // With a duration of 1 at 1/30 s, this comes after about 30 frames; Done then enters the
        // Dead that Die planned.
        if (state is Dying && state.progress >= 1)
        {
            states.Done();
            return;
        }
        // Controller mode moves and returns, so turning and Moving targets are handled only in
        // AgentAnimator mode.
        if (_movementType == MovementType.CharController)
        {
            if (_controller != null) _controller.Move((direction * speed + affectedByGravity) * Time.deltaTime);
            return;
        }
        if (state is Staying && _isRotatedByAnimation)
        {
            // The turn is capped at _rotationSpeed * deltaTime: 180°/s at 1/30 s allows 6° per
            // frame.
            transform.Rotate(Vector3.up, Mathf.Clamp(_animatorAngle, -_rotationSpeed * Time.deltaTime, _rotationSpeed * Time.deltaTime));
        }
        var moving = state as Moving;
        if (moving != null)
        {
            var diff = (moving.target - transform.position).ZeroY();
            // Within _minDistanceToReachPoint, 0.5 by default, the target counts as reached and
            // the state finishes.
            if (diff.magnitude <= _minDistanceToReachPoint)
            {
                states.Done();
                return;
            }
            transform.rotation = Util.MoveTowards(transform.rotation, Quaternion.LookRotation(diff), _rotationSpeed * Time.deltaTime);
            // MoveTowards from zero caps the step at data.speed * deltaTime and never goes past
            // diff.
            transform.position += Vector3.MoveTowards(Vector3.zero, diff, data.speed * Time.deltaTime);
        }
    }

    protected virtual void OnLeave(CharState state)
    {
    }

    public virtual void OnControllerColliderHit(ControllerColliderHit hit)
    {
    }

    public virtual void OnDrawGizmos()
    {
    }

    protected virtual void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
    }

    protected virtual void UpdateColliderSizes()
    {
    }

    public bool IsAlive()
    {
        // True for Staying, Moving or any other Alive; false for Dying, Dead or a null state.
        return state is Alive;
    }

    public bool IsFriend()
    {
        return enemyInfo.friend;
    }

    public bool IsEnemy()
    {
        return !enemyInfo.friend;
    }

    public bool IsBoss()
    {
        return data.boss;
    }

    public bool IsNonAggressive()
    {
        return isNonAggressive;
    }

    public Vector3 Center()
    {
        return PartialHeight(0.5f);
    }

    public Vector3 Eyes()
    {
        return PartialHeight(0.9f);
    }

    public float Height()
    {
        return _capsuleCollider != null ? _capsuleCollider.bounds.size.y : 0;
    }

    /// <summary>
    /// The point on the body's vertical axis at the given fraction of its height.
    /// </summary>
    public Vector3 PartialHeight(float part)
    {
        if (_capsuleCollider == null) return transform.position;
        var bounds = _capsuleCollider.bounds;
        // Example: bounds from y 0 with height 2 give Center at y 1 and Eyes at y 1.8.
        return new Vector3(bounds.center.x, bounds.min.y + part * bounds.size.y, bounds.center.z);
    }

    /// <summary>
    /// Spreads the volley's raw damage over the weapons; expected is the damage the whole attack
    /// cycle may deal, which no volley exceeds. A weapon keeps the first plan of its volley.
    /// </summary>
    protected void PlanShooting(float expected, float raw, params Weapon[] weapons)
    {
        foreach (var weapon in weapons)
        {
            // Example: expected 10, raw 30 and two weapons give each weapon a plan of 5.
            weapon.Plan(Mathf.Min(raw, expected) / weapons.Length);
        }
    }

    /// <summary>
    /// Takes a hit: the subclass may change the damage, then health drops, OnHurt runs, and at no
    /// health the character dies.
    /// </summary>
    public void Damage(DamageInfo info)
    {
        // Hits on a dying or dead character are dropped without updating lastDamageInfo.
        if (!IsAlive()) return;
        lastDamageInfo = info;
        var damage = ModifyDamage(info.damage, info);
        // Health can drop below zero here; Die then sets it to 0.
        health -= damage;
        if (health <= 0)
        {
            Die();
            return;
        }
        OnHurt();
    }

    protected virtual float ModifyDamage(float damage, DamageInfo info)
    {
        // An invulnerable character still takes the hit as 0 damage, so OnHurt runs.
        return isInvulnerable ? 0 : damage;
    }

    protected virtual void OnHurt()
    {
        if (_animator != null) _animator.SetInteger("pain", 1);
    }

    public void AutoDieWithOutKiller()
    {
        // A blank DamageInfo, so the death has no killer.
        lastDamageInfo = new DamageInfo();
        Die();
    }

    private void Die()
    {
        health = 0;
        // Change drops any queued plan; the base dying duration is 1 s.
        states.Change(new Dying { duration = GetDyingDuration() }, new Dead());
    }

    protected virtual float GetDyingDuration()
    {
        return 1;
    }

    protected virtual void OnDyingEffectsHandler()
    {
    }

    public bool CanBeStunned(DamageInfo info)
    {
        // False for a null info, a character that is not alive, or an invulnerable one.
        return info != null && IsAlive() && !isInvulnerable;
    }

    protected virtual void OnEmpStun(float time)
    {
        _status.ReportQuick("Stunned " + time + "s");
    }

    protected virtual void OnEmpStunFinish()
    {
        _status.ReportQuick("Stun over");
    }

    public virtual void Scan(float damageModifier = 1, bool scanExplosivePoints = true)
    {
        // The base class ignores both parameters and only sets the flag.
        _scanned = true;
    }

    public bool IsScanned()
    {
        return _scanned;
    }

    public virtual Collider GetWeakSpot()
    {
        return null;
    }

    public virtual int GetWeakSpotHits()
    {
        return 0;
    }

    public virtual bool WeakSpotIsExplosive()
    {
        return false;
    }

    /// <summary>
    /// A hit counts on the weak spot when it lands within distance of the spot's collider.
    /// </summary>
    public static bool IsWeakSpotHit(Collider weakSpot, Vector3 hitPoint, float distance)
    {
        // SqrDistance is 0 for a point inside the bounds; a distance of 0.2 accepts squared
        // distances up to 0.04.
        return weakSpot != null && weakSpot.bounds.SqrDistance(hitPoint) <= distance * distance;
    }
}
