/*
 * Drives a large walking enemy through a queue of states: it sleeps, wakes, walks to the nearest
 * placement point, then repeatedly chooses a weapon, aims, fires and waits. Init attaches weapon
 * instances to named child points and builds the table that turns state types into animator
 * values. OnEnter, OnUpdate and OnLeave react to state changes, set animator parameters, update
 * the laser sights and plan damage for each volley. The aim fields written in OnUpdate are read
 * back through the IShooter queries. Scan picks a random collider as the weak spot, and
 * ModifyDamage scales hits on that spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;

public class Chicken : Character, IShooter {
  /// <summary>
  /// `places` holds every ChickenPlace found at Init. `place` is the destination of the last
  /// Walking state; while it is null, Waiting starts the first walk.
  /// </summary>
  List<ChickenPlace> places;
  ChickenPlace place;

  public const float ChickenDisappearanceDelay = 3.5f,
                     ChickenDisappearanceTime = 1f;

  /// <summary>
  /// This static table is rebuilt on each Init. OnEnter stops at the first entry that matches, so
  /// list order decides the value. Sleeping and WakingUp subclass Staying and would otherwise get
  /// 1.
  /// </summary>
  static List<KeyValuePair<Type, int>> statesMap;
  /// <summary>
  /// Maps each weapon instance to the attachment object it sits on. GetMuzzle returns that object's
  /// transform, and OnEnter finds the launchers by the attachment's name.
  /// </summary>
  Dictionary<Weapon, GameObject> weapons = new Dictionary<Weapon, GameObject>();
  
  Visual.Laser _laserRocket;

  Visual.Laser _laserGunR;
  Visual.Laser _laserGunL;

  Weapon _cannonLeft;

  bool _useLaserAiming;
  /// <summary>
  /// Null means no locked aim. It is set to the target's centre while a covered human is aimed at
  /// with lasers, and cleared on entering a fresh PreShoot or a PostShoot.
  /// </summary>
  Vector3?  _aimPoint;
  Vector3 _aimPointSmoothed;

  public Texture laserRedTrail;
  
  public PhysicMaterial physicMaterial;
  
  Shoot.With _selectedWeapon;

  float _pitchAngleSmoothed;

  public Transform turret;

  public Transform leftFoot;
  public Transform rightFoot;

  bool _shouldStomp;

  Rigidbody[] limbs;
  Collider[] colliders;
  Collider weakSpot;
  /// <summary>
  /// Counts weak-spot hits on this instance; GetWeakSpotHits reports it.
  /// </summary>
  int weakSpotHits;
  
  /// <summary>
  /// Multiplier for weak-spot hits, taken from the argument of the first Scan.
  /// </summary>
  float weakSpotDamageModifier = 1;

  /// <summary>
  /// Rigidbodies and colliders are captured once here. Colliders added later, such as the
  /// BoxColliders added on death, are never weak-spot candidates.
  /// </summary>
  public Chicken(GameObject gameObject, LODObject characterPoolObject)
    : base(gameObject, characterPoolObject) {
    limbs = gameObject.GetComponentsInChildren<Rigidbody>();
    colliders = gameObject.GetComponentsInChildren<Collider>();
    CreateLasers();
  }

  /// <summary>
  /// Written by OnUpdate during PreShoot and Shoot, and returned by ShootingTo for weapons and
  /// lasers.
  /// </summary>
  public Vector3 shootingTo { get; protected set; }

  public bool IsShootingCannon()
  {
    return _selectedWeapon == Shoot.With.Cannon;
  }

  public override void Init(Hive.EnemyInfo newEnemyInfo) {
    _rotationSpeed = 90;
    _minDistanceToReachPoint = 2;

    _isRotatedByAnimation = true;
    _minAbsAngleToAutorotate = float.PositiveInfinity;

    _movementType = MovementType.AgentAnimator;
    // Placement points are collected once, so points created after Init are never walked to.
    places = UnityEngine.Object.FindObjectsOfType<ChickenPlace>().ToList();
    leftFoot = Util.FindChildInHierarchy(gameObject, "LeftFoot").transform;
    rightFoot = Util.FindChildInHierarchy(gameObject, "RightFoot").transform;

    statesMap = new Dictionary<Type, int> { 
      { typeof(Sleeping),     3 },
      { typeof(WakingUp),     4 },
      { typeof(Character.Staying), 1 },
      { typeof(Character.Moving),  2 }
    }.ToList();

    base.Init(newEnemyInfo);
    
    _animatorHelper.secondLayerWeight = 1;

    // Five attachment points each get their own weapon. Both cannons come from the same weapon
    // data entry, and so do both rocket launchers.
    Dictionary<string, string> weaponMatching = new Dictionary<string, string>() {
      { "Machinegun", "ChickenMachinegun" },
      { "CannonLeft", "ChickenCannon" }, 
      { "CannonRight", "ChickenCannon" }, 
      { "RocketLauncherLeft", "ChickenRocketLauncher" }, 
      { "RocketLauncherRight", "ChickenRocketLauncher" }
    };
    foreach (var pair in weaponMatching) {
      string point = pair.Key;
      string weaponName = pair.Value;
      var pointObject = Util.FindChildInHierarchy(gameObject, point);
      
      Weapon weapon = Main.Instance.Data.weapons[weaponName].Create();
      Util.SetParentAndReset(weapon.transform, pointObject.transform);
      weapon.SetOwner(this);
      weapons[weapon] = pointObject;

      if (pair.Key == "CannonLeft") {
        _cannonLeft = weapon;
      }
    }
    
    // Two glow markers sit under the same bone, mirrored at x = 0.2 and x = -0.2. EnableLamps
    // finds them by the name "LampGlowPos", which the "LaserPos" objects do not share.
    Util.MoveToLocal(Util.SetParent(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(gameObject, "Point021")), new Vector3(0.2f, -1f, 0.3f), Quaternion.Euler(90, 0, 0));
    Util.MoveToLocal(Util.SetParent(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(gameObject, "Point021")), new Vector3(-0.2f, -1f, 0.3f), Quaternion.Euler(90, 0, 0));
    // Lamps stay dark until WakingUp is left.
    EnableLamps(false);

    // Starts with a sleep of duration 1 and a wake-up of duration 3. The final open-ended Waiting,
    // with place still null, triggers the walk to the nearest point.
    states.Change(new FullState[] { new Sleeping { duration = 1 }, new WakingUp {duration = 3}, new Waiting()});
    PostInit();
  }

  /// <summary>
  /// Adds three red lasers on new children of the left rocket launcher and of both cannons. The
  /// rocket sight uses only the left launcher.
  /// </summary>
  void CreateLasers() {	
    var laserRocketObj = Util.SetParentAndReset(new GameObject("LaserPos"), Util.FindChildInHierarchy(gameObject, "RocketLauncherLeft"));
    _laserRocket = Visual.CreateLaser(laserRocketObj, Color.red, false);
    _laserRocket.barrel = laserRocketObj.transform;
    _laserRocket.renderer.material.mainTexture = laserRedTrail;

    var laserLeftGunObj = Util.SetParentAndReset(new GameObject("LaserPos"), Util.FindChildInHierarchy(gameObject, "CannonLeft"));
    _laserGunL = Visual.CreateLaser(laserLeftGunObj, Color.red, false);
    _laserGunL.barrel = laserLeftGunObj.transform;
    _laserGunL.renderer.material.mainTexture = laserRedTrail;

    var laserRightGunObj = Util.SetParentAndReset(new GameObject("LaserPos"), Util.FindChildInHierarchy(gameObject, "CannonRight"));
    _laserGunR = Visual.CreateLaser(laserRightGunObj, Color.red, false);
    _laserGunR.barrel = laserRightGunObj.transform;
    _laserGunR.renderer.material.mainTexture = laserRedTrail;
  }

  protected override void PostInit() {
    base.PostInit();
  }

  /// <summary>
  /// Only the exact Staying type becomes Waiting, so generic idling goes through the decision logic
  /// in OnUpdate; subclasses pass through to the base.
  /// </summary>
  protected override CharState Specify(CharState state)
  {
    if (state.GetType() == typeof(Character.Staying))
    {
      return new Waiting();
    }
    return base.Specify(state);
  }

  protected override void OnEnter(CharState state) {
    // The destination becomes the current place, so a later random walk picks another point.
    if (state is Walking)
      place = (state as Walking).to;

    var shoot = state as Shoot;

    // A rocket volley adds 4 launches to each launcher and sets damageMod so that all 8 rockets
    // together deal the parameter's total. Example: total 80 and rocket damage 10 gives 80 / (4 ×
    // 2 × 10) = 1. With the default (total = one rocket's damage), mod = 1/8.
    if (shoot != null && shoot.with == Shoot.With.RocketLauncher)
    {
      const int rocketsInTrap = 4;
      
      var leftLauncher = weapons.First((w) => w.Value.name == "RocketLauncherLeft").Key.GetComponent<Launcher>();
      var rightLauncher = weapons.First((w) => w.Value.name == "RocketLauncherRight").Key.GetComponent<Launcher>();

      float totalDamage = data.GetParam("chicken", 5, leftLauncher.data.damage);
      leftLauncher.launches += rocketsInTrap;
      leftLauncher.damageMod = totalDamage / (rocketsInTrap * 2 * leftLauncher.data.damage);

      totalDamage = data.GetParam("chicken", 5, rightLauncher.data.damage);
      rightLauncher.launches += rocketsInTrap;
      rightLauncher.damageMod = totalDamage / (rocketsInTrap * 2 * rightLauncher.data.damage);
    }
    
    if (state is PreShoot)
    {
      // A resumed, interrupted PreShoot keeps its aim point and does not start snipering again.
      if (!state.interrupted)
      {
        _aimPoint = null;
        if(_useLaserAiming) { Scene.Hive.StartSnipering(this, state.duration); }
      }
    }

    if (state is PostShoot)
    {
      _aimPoint = null;
    }

    // On death every renderer's object becomes a loose physics piece with an upward velocity of 3
    // plus a random offset of up to 5. Three explosions spawn on a sphere of half the height
    // around the centre; Range(1, 3) picks effect 01 or 02.
    if (state is Dying) {
      var renderers = gameObject.GetComponentsInChildren<Renderer>().ToList();
      foreach (var r in renderers) {
        var o = r.gameObject;
        o.layer = Const.LayerDynamic;
        var rigidbody = o.AddComponent<Rigidbody>();
        rigidbody.mass = 10.0f;
        rigidbody.velocity = (Vector3.up * 3.0f) + (UnityEngine.Random.insideUnitSphere * 5.0f);
        o.AddComponent<BoxCollider>();
        o.AddComponent<MiniScript>().Charge(float.MaxValue, null, null, (s) => {
          if (Util.ChancePerTime(10f, s, "spark", 0.2f)) {
          }
        }, null);
      }

      for (var i = 0; i < 3; i++) {
        var position = Center() + UnityEngine.Random.onUnitSphere * (Height() / 2.0f);
        var spawningObject = new GameObject("Boom");
        Util.MoveTo(spawningObject, position);
        var boomCont = Util.AttachInstantiated(spawningObject, "FxExplosion0" + UnityEngine.Random.Range(1, 3));
        boomCont.AddComponent<MiniScript>().Charge(3.0f, null, null, null, (s) => {
          // Destroying the parent removes the "Boom" holder together with the effect under it.
          GameObject.Destroy(Util.GetParent(s.gameObject));
        });

        Scene.EffectsManager.ShowDynamicLightFlash(position, gameObject, Util.ColorFromBytes(0xCD, 0x88, 0x6A, 0xff));
      }

      // Overrides the dying duration to 3.
      state.duration = 3f;
    }

    if (state is Dying)
    {
      EnableLamps(false);
    }

    // All shooting-cycle states subclass Staying and map to 1, and Walking maps to 2 through
    // Moving.
    if (state is FullState)
      foreach (KeyValuePair<Type, int> pair in statesMap)
        if (state.GetType() == pair.Key || state.GetType().IsSubclassOf(pair.Key)) {
          _animator.SetInteger("state", pair.Value);
          break;
        }
    
    base.OnEnter(state);
  }

  protected override void OnUpdate(CharState state)
  {
    var target = Hive.GetTarget(this);

    float angle = 0;
    // While staying, yaw is measured from 3 units above the feet to the look point and normalised.
    // The same angle gates decisions at 40 degrees below. Pitch is the signed angle between the
    // look direction and its horizontal projection, smoothed at 60 degrees per second.
    if (state is Staying)
    {
      var lookTo = _aimPoint != null ? ShootingTo() : target.transform.position;
      var delta = lookTo - (transform.position + new Vector3(0, 3, 0));
      var angleBetweenQ = Quaternion.FromToRotation(transform.forward, delta.ZeroY());
      var eul = angleBetweenQ.eulerAngles;
      angle = eul.y.NormAngle();
      _animatorAngle = angle;
      
      var angleUp = Mathf.Sign(delta.y) * Vector3.Angle(delta.normalized, delta.ZeroY().normalized);
      _pitchAngleSmoothed = Mathf.MoveTowardsAngle(_pitchAngleSmoothed, angleUp, Time.deltaTime * 60.0f).NormAngle();
      _animator.SetFloat("pitchAngle", _pitchAngleSmoothed);
    }

    // choose what to do & where to move
    if (state is Waiting && place == null)
    {
      // The local `place` shadows the field; the field is set when Walking is entered. Returning
      // skips the rest of the frame.
      if (places.Any())
      {
        var place = places.OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).First();
        states.Change(new FullState[] { 
          new Walking(place)
        });
        return;
      }
    }
    else if (state is Waiting && state.duration == 0 && Mathf.Abs(angle) < 40) {
      if (!(states.xhistory.FirstOrDefault() is Walking) && places.Any(p => p != place) &&
          Util.Chance(data.recoverChance)) {
        states.Plan(new Walking(Util.RandomFrom(places.Where(p => p != place))));
      }
      else {

        // Weights come from parameters 0, 1 and 2, each defaulting to 1, which gives each weapon
        // an equal third.
        var rDict = new Dictionary<Shoot.With, float>() { { Shoot.With.Machinegun, data.GetParam("chicken", 0, 1f) }, { Shoot.With.Cannon, data.GetParam("chicken", 1, 1f) }, { Shoot.With.RocketLauncher, data.GetParam("chicken", 2, 1f) } };
        var selectedWeapon = Util.RandomByWeights(rDict);
        _selectedWeapon = selectedWeapon;
        
        _useLaserAiming = (selectedWeapon != Shoot.With.Machinegun);

        // The mission modifier stretches the wind-up: a base of 2 with a modifier of 0.5 gives 3.
        PreShoot pre = new PreShoot() { duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1 + Scene.Mission.PreShootTimeMod()) };        
        Shoot shoot;
        shoot = new Shoot(selectedWeapon);

        shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
        PostShoot post = new PostShoot() { duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot) };
        Waiting w;
        w = new Waiting() { duration = Util.ApplyRandomness(data.tCovered, data.rCovered) };
        states.Plan(new FullState[] { pre, shoot, post, w });
      }
      states.Done();
      return;
    }

    // The lock on a covered human is re-evaluated every frame for rockets but set only once per
    // cycle for cannons. On the first lock, the smoothed point starts up to 3 units off the
    // target, so the beam sweeps in.
    if(_aimPoint == null || _selectedWeapon == Shoot.With.RocketLauncher)
    {
      if(_useLaserAiming)
      {
        if(state is PreShoot || state is Shoot)
        {
          if(target is Human && (target as Human).IsInCoverAny())
          {
            if (!_aimPoint.HasValue)
            {
              _aimPointSmoothed = target.Center() + Util.RandomInCircle() * 3.0f;
            }
            _aimPoint = target.Center();
  
          }

        }
      }
    }      



    if(_aimPoint != null)
    {
      _aimPointSmoothed = Vector3.Lerp(_aimPointSmoothed, _aimPoint.GetValueOrDefault(), Time.deltaTime * 5.0f);
    }


     // The aim wobbles around the lock in a plane facing the target. Its amplitude, 0.5 × (1 −
     // progress), shrinks to zero by the end of PreShoot.
     if (state is PreShoot && _aimPoint != null)
      {
        Vector3 newAimDelta = 0.5f * (1 - state.progress) * (Quaternion.LookRotation(target.Center() - Center()) * 
                                          new Vector3(Mathf.Sin(5.0f * Time.time / 0.75f + Mathf.PI / 2.0f), Mathf.Cos(4.0f * Time.time / 0.75f)));
        shootingTo = _aimPoint.Value + newAimDelta;
      } 

      if (state is Shoot)
      {
        // Parameter index 3 is for the machinegun, 4 for the cannon and 5 for rockets, with a
        // default of 300. Index 5 is also read as the rocket volley total in OnEnter.
        int weaponIndex = 5;
        if ((state as Shoot).with == Shoot.With.Machinegun) { weaponIndex = 3; }
        else if ((state as Shoot).with == Shoot.With.Cannon) { weaponIndex = 4; }        

        float damageMaxPerMinute = data.GetParam("chicken", weaponIndex, 300f);
        float existingDamage = plannedDamage;

        float minutes;
        // The first volley counts 3 plus the lead-in times; later volleys count the whole previous
        // cycle. Example: rate 300 over a window of 2 gives maxByTime 600 and maxDamage = min(300,
        // plannedDamage).
        if(Util.FirstOfType<Shoot>(states.xhistory) == null) { minutes = 3f + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot; 
        } else { minutes = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot + data.tPreShoot * (1 + Scene.Mission.PreShootTimeMod()) + data.tShoot; }

        float maxByTime = damageMaxPerMinute * minutes;

        float maxDamage = Mathf.Min(maxByTime * 0.5f, existingDamage);

        // Only weapons matching the selected kind are passed in; see IsActuallyShooting.
        PlanShooting(maxByTime, maxDamage, weapons.Keys.Where((w) => IsActuallyShooting(w)).ToArray());

        if (_aimPoint != null && target != null)
        {
          // The aim slides from the smoothed point toward the target's centre and covers 80% of
          // the way by the end of Shoot.
          shootingTo = Vector3.Lerp(_aimPointSmoothed, target.Center(), state.progress * 0.8f);
        }
        else shootingTo = target.Center();
      }

    _animator.SetBool("makeShot", _selectedWeapon == Shoot.With.Cannon && _cannonLeft != null && _cannonLeft.IsShooting());

    // The rocket sight shows during PreShoot and Shoot; the cannon sights show only in PreShoot.
    if(_laserRocket != null)
    {
      Visual.UpdateLaser(_laserRocket, (state is PreShoot || state is Shoot) && _useLaserAiming && _selectedWeapon == Shoot.With.RocketLauncher, state.progress, ShootingTo());
    }      

    if(_laserGunL != null)
    {
      Visual.UpdateLaser(_laserGunL, state is PreShoot && _useLaserAiming && _selectedWeapon == Shoot.With.Cannon, state.progress, ShootingTo());
    }

    if(_laserRocket != null)
    {
      Visual.UpdateLaser(_laserGunR, state is PreShoot && _useLaserAiming && _selectedWeapon == Shoot.With.Cannon, state.progress, ShootingTo());
    }

    if(IsAlive())
    {
      // A stomp is armed when the feet differ in height by more than 0.2. It fires once, with a
      // sound and a camera shake, when they come back within 0.05, so the band in between prevents
      // repeats.
      Vector3 lFoot = leftFoot.position;
      float footDist = Mathf.Abs(lFoot.y - rightFoot.position.y);
      if(footDist > 0.2f)
      {
        _shouldStomp = true;
      }
      else if(_shouldStomp && footDist < 0.05f)
      {
        Scene.EffectsManager.PlayCachedSound("ED290_step", transform.position);
        Scene.Camera.OnExplosion(transform.position, 0.5f);
        _shouldStomp = false;
      }
    }

    // finish all non-looping stuff
    if (state is Sleeping ||
      state is WakingUp ||
      (state is PreShoot && Mathf.Abs(angle) < 40 && _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex).nameHash == Animator.StringToHash("Base.Staying") ||
      state is Shoot || state is PostShoot || state is Waiting && state.duration != 0)) {
      // These states end at progress 1. PreShoot must also face within 40 degrees and have its
      // base layer in Base.Staying. The open-ended Waiting is excluded and ends only through the
      // decision branch.
      if (state.progress >= 1) {
        states.Done();
        return;
      }
    }
    
    base.OnUpdate(state);
  }

  protected override void OnLeave(CharState state) {
    if (state is WakingUp)
      EnableLamps(true);

    if(state is PreShoot)
    {
      if(_useLaserAiming)
      {
        // Pairs with StartSnipering in OnEnter.
        Scene.Hive.StopSnipering(this);
      }
    }

    base.OnLeave(state);
  }

  protected override void OnHurt() {
    base.OnHurt();
  }

  void SetPain(int pain) {
    _animator.SetInteger("pain", pain);
  }

  protected override float ModifyDamage(float damage, DamageInfo info) {
    // Returns zero damage while non-aggressive, before any weak-spot handling.
    if (IsNonAggressive()) return 0;

    if (info is HitInfo) {
      var hitInfo = info as HitInfo;
      // A weak-spot hit multiplies the damage, counts toward this instance and the mission
      // statistics, plays a sound and shows a localized critical-hit label.
      if (hitInfo.hitObject && IsWeakSpotHit(weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance)) {
        damage *= weakSpotDamageModifier;
        weakSpotHits++;
        Main.Instance.Statistics.missionStatistics.weakSpotHits++;
        Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
        if (_status != null) {
          _status.ReportQuick(UIUtil.ToNGUIString(Color.red) + HdLocalizationManager.Instance.Localize("loc_critical_hit"));
        }
      }
    }

    return base.ModifyDamage(damage, info);
  }

  protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
  {
    // Pain is reset as soon as the "pain" transition starts, so it does not retrigger.
    if (transitionInfo.userNameHash == Animator.StringToHash("pain"))
    {
      SetPain(0);
    }
  }


  public void EnableLamps(bool enable) {
    // Searches the hierarchy by name on every call.
    Util.FindCustomChildren(gameObject, (o) => o.name == "LampGlowPos").ToList().ForEach(o => o.SetActive(enable));
  }

  protected override void UpdateColliderSizes()
  {
  }
  
  public override void Scan(float damageModifier = 1, bool scanExplosivePoints = true)
  {
    // While invulnerable nothing is scanned, not even in the base.
    if (isInvulnerable) return;
    
    if(!IsScanned())
    {
      // The ignore list is non-empty, so the use list is never consulted. A collider is a
      // candidate unless it is named in the list or carries a CharacterController.
      var weakSpotNamesIgnore = new string[]{"Bone001", "Bone009", "root", "Chicken", "IK Chain004", "Point033","IK Chain002", "Point032"};
      var weakSpotNamesUse = new string[]{};
      List<Collider> weakSpotCandidates = new List<Collider>();

      foreach(var c in colliders)
      {
        bool b = false;
        if (weakSpotNamesIgnore.Length > 0)
        {
          bool ignore = false;
          for(int i = 0; i < weakSpotNamesIgnore.Length; ++i)
          {
            if(c.name == weakSpotNamesIgnore[i] || c.GetComponent<CharacterController>())
            {
              ignore = true;
              break;
            }
          }          
          b = !ignore;
        }
        else if(weakSpotNamesUse.Length > 0)
        {
          bool use = false;
          for(int i = 0; i < weakSpotNamesUse.Length; ++i)
          {
            if((c.name == weakSpotNamesUse[i]) && !c.GetComponent<CharacterController>())
            {
              use = true;
              break;
            }
          }        
          b = use;
        }

        if(b)
        {
          weakSpotCandidates.Add(c);        
        }      
      }

      // The integer Range excludes its upper bound, so each candidate is equally likely. The weak
      // spot is chosen only on the first scan, while base.Scan runs on every call.
      Transform wst = weakSpotCandidates[UnityEngine.Random.Range(0, weakSpotCandidates.Count)].transform;
      weakSpot = wst.collider;
      weakSpotDamageModifier = damageModifier;
    }

    base.Scan(damageModifier, scanExplosivePoints);
  }

  public override Collider GetWeakSpot()
  {
    // No weak spot is reported before the first scan.
    if (!IsScanned()) return null;
    return weakSpot;
  }

  public override int GetWeakSpotHits()
  {
    return weakSpotHits;
  }

  public virtual void OnWeaponShot()
  {
  }


  
  /// <summary>
  /// Marker states; as Staying subclasses they share animator value 1 except where statesMap lists
  /// them.
  /// </summary>
  protected class Sleeping : Staying { }
  protected class WakingUp : Staying { }

  /// <summary>
  /// A move whose end point is the chosen placement point, kept so OnEnter can record it.
  /// </summary>
  protected class Walking : Moving {
    public ChickenPlace to;
    public Walking(ChickenPlace to) : base(to.transform.position) {
      this.to = to;
    }
  }

  protected class Waiting : Staying { }
  protected class PreShoot : Staying { }

  protected class Shoot : Staying {
    public enum With { Machinegun, Cannon, RocketLauncher }
    public With with;
    public Shoot(With with) {
      this.with = with;
    }
  }
  
  protected class PostShoot : Staying { }

  public bool IsShootingWithMachinegun()
  {
    return state is Shoot && (state as Shoot).with == Shoot.With.Machinegun;
  }

  public bool IsShootingWithCannon()
  {
    return state is Shoot && (state as Shoot).with == Shoot.With.Cannon;
  }

  public bool IsShootingWithRockets()
  {
    return state is Shoot && (state as Shoot).with == Shoot.With.RocketLauncher;
  }




  public bool WantToShoot() {
    return state is PreShoot;
  }

  public bool IsShooting() {
    return state is Shoot;
  }

  public bool IsActuallyShooting(Weapon weapon) {
    var shoot = state as Shoot;
    // A null weapon asks whether any volley is running. Otherwise the weapon's name without
    // "Chicken" must equal the kind, so "ChickenCannon" matches Cannon.
    if (weapon == null) return shoot != null;
    if (shoot == null) return false;
    if (weapon.name.WithoutPrefix("Chicken") != shoot.with.ToString()) return false;
    return true;
  }


  public Character ShootingToCharacter() {
    return Hive.GetTarget(this);
  }
  
  public Vector3 ShootingTo() {
    return shootingTo;
  }

  /// <summary>
  /// The barrel index is ignored; the attachment point serves as the muzzle.
  /// </summary>
  public Transform GetMuzzle(Weapon weapon, int barrel) {
    return weapons[weapon].transform;
  }

  public bool IsInCover() {
    return false;
  }


}
