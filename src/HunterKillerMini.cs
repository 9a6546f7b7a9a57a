/*
 * Runs a small flying enemy that moves between connected fly pens and fires at its target from
 * each stop, driven by the inherited Character state machine. PostInit starts it in MovingToCover
 * toward a random point in its first pen. After that, OnEnter, OnUpdate and OnLeave react to each
 * state: after arriving it waits, then either flies to a connected pen or plans a PreShoot, Shoot,
 * PostShoot sequence followed by another wait. Every frame OnUpdate steers toward the saved place
 * and tilts the body from recent accelerations, while AimTo and the shootingTo/aimSaved pair give
 * the point the weapon reads through the IShooter members. Damage can stun it, and after a scan
 * weak-spot hits scale damage. When dying it throws off its propellers, frees its pen and falls
 * under reduced gravity until it hits something or the dying time runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HunterKillerMini : Character, IShooter
{
	/// <summary>
	/// Common base of the drone's states, so a check against Character.Moving also matches them;
	/// the base is always built with Vector3.zero.
	/// </summary>
	protected class Flying : Character.Moving
	{
		public Flying() : base(Vector3.zero)
		{
		}
	}

	/// <summary>
	/// Carries the destination pen, which may be null, and the point to fly to; OnEnter copies both
	/// into mCurrentPen and place.
	/// </summary>
	protected class MovingToCover : HunterKillerMini.Flying
	{
		public HdPen pen;

		public Vector3 position;

		public MovingToCover(HdPen pen)
		{
		    this.pen = pen;
		    // The random point is fixed when the state is created, so one MovingToCover keeps a
		    // single destination for its whole run.
		    this.position = pen.GetRandomXYPositionInPen();
		}

		/// <summary>
		/// Without a pen, entering this state keeps mCurrentPen unchanged and only sets place.
		/// </summary>
		public MovingToCover(Vector3 position)
		{
		    this.position = position;
		}
	}

	protected class Waiting : HunterKillerMini.Flying
	{
		public Waiting()
		{
		}
	}

	protected class PreShoot : HunterKillerMini.Flying
	{
		public PreShoot()
		{
		}
	}

	protected class Shoot : HunterKillerMini.Flying
	{
		public Shoot()
		{
		}
	}

	protected class PostShoot : HunterKillerMini.Flying
	{
		public PostShoot()
		{
		}
	}

	protected class Vanishing : HunterKillerMini.Flying
	{
		public Vanishing()
		{
		}
	}

	protected class Stunned : HunterKillerMini.Flying
	{
		public Stunned()
		{
		}
	}

	/// <summary>
	/// The drone's own eased speed; each frame it is copied to base.speed, and its change feeds
	/// accelerations.
	/// </summary>
	private float speed;

	/// <summary>
	/// Multiplier on data.dps when shooting damage is planned in OnEnter.
	/// </summary>
	private float dpsFactor = 1f;

	/// <summary>
	/// Holds up to 10 recent per-second speed changes; their average tilts the body forward or
	/// back.
	/// </summary>
	private Queue<float> accelerations = new Queue<float>();

	/// <summary>
	/// When set and data.weapons lists two or more entries, GiveWeapons uses the second entry.
	/// </summary>
	private bool useSecondaryWeapon;

	/// <summary>
	/// Pen the drone is registered in; released by MarkPenAsFree and MoveToCover.
	/// </summary>
	private HdPen mCurrentPen;
	
	/// <summary>
	/// Destination set on entering MovingToCover; OnUpdate reads its Value for every Alive state.
	/// </summary>
	private Vector3? place;

	/// <summary>
	/// Set once PreShoot has stored shootingTo, and reset on each PreShoot entry.
	/// </summary>
	private bool aimSaved;

	/// <summary>
	/// Reported to the weapon through IsActuallyShooting.
	/// </summary>
	protected bool isShooting;

	protected Vector3 shootingTo;

	private GameObject mMuzzle;

	private Weapon mWeapon;

	public Transform _leftFrontPropeller;

	public Transform _rightFrontPropeller;

	public Transform _leftBackPropeller;

	public Transform _rightBackPropeller;

	protected List<GameObject> mEffects;

	/// <summary>
	/// Set when leaving MovingToCover; used for the dying fall and as the base velocity of the
	/// thrown propellers.
	/// </summary>
	private Vector3 velocity;

	private List<Character> enemies;

	/// <summary>
	/// Set by a controller hit during Dying; OnUpdate then ends Dying early.
	/// </summary>
	private bool collidedWithSomething;

	private Glu.SoundManager.ISoundEffectInstance _iEngineSound;

	private bool _flyAway;

	private Collider _weakSpot;

	private int _weakSpotHits;

	private float _weakSpotDamageModifier = 1f;

	private bool _weakSpotIsExplosive;

	public HunterKillerMini(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
	{
		mEffects = new List<GameObject>();
	}

	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		// The movement type is set before base.Init runs.
		_movementType = Character.MovementType.CharController;
		base.Init(newEnemyInfo);
		// Zero gravity keeps the drone hovering; the dying fall is applied by hand in OnUpdate.
		affectedByGravity = Vector3.zero;
		// The effect handle is disposed by the using block; only the spawned instance is kept,
		// played in PostInit, stopped when dying and disposed in Destroy.
		using (Glu.SoundManager.ISoundEffect soundEffect = Glu.SoundManager.SoundManager.Instance.GetEffect("HK_Mini_Engine"))
		{
			if (soundEffect != null)
			{
				_iEngineSound = soundEffect.SpawnInstance();
			}
		}
		// Head hits use the body capsule, since the drone has no separate head collider.
		this._headCollider = this._capsuleCollider;
		_flyAway = false;
		PostInit();
	}

	protected override void PostInit()
	{
		base.PostInit();
		if (_iEngineSound != null)
		{
			_iEngineSound.Play();
		}
		mCurrentPen = enemyInfo.firstPen;
		// The first pen must exist and be a fly pen; MovingToCover below reads a random point from
		// it.
		HdDebug.Assert(mCurrentPen != null && mCurrentPen.Type == HdPen.eType.Fly, " Pen not assigned to Hkmini pen  ");
		// Entering this state registers the drone in the pen and sets place, which OnUpdate needs
		// from the first frame.
		states.Change(new Character.FullState[]
		{
			new MovingToCover(mCurrentPen)
		});
		// GiveWeapons has to run before SetMissionAccuracy, which writes to mWeapon.
		GiveWeapons();
		SetEffects();

		SetMissionAccuracy();
	}

	protected virtual void SetEffects()
	{
		GameObject gameObject = Util.AttachInstantiated(Util.FindChildInHierarchy(this.gameObject, "propeller_front_left_fx"), "HkMini_EngineEffect");
		GameObject gameObject2 = Util.AttachInstantiated(Util.FindChildInHierarchy(this.gameObject, "propeller_front_right_fx"), "HkMini_EngineEffect");
		GameObject gameObject3 = Util.AttachInstantiated(Util.FindChildInHierarchy(this.gameObject, "propeller_back_left_fx"), "HkMini_EngineEffect");
		GameObject gameObject4 = Util.AttachInstantiated(Util.FindChildInHierarchy(this.gameObject, "propeller_back_right_fx"), "HkMini_EngineEffect");
		// All four engine effects are kept in mEffects so DestroyEffects can remove them.
		mEffects.Add(gameObject);
		mEffects.Add(gameObject2);
		mEffects.Add(gameObject3);
		mEffects.Add(gameObject4);
	}

	protected virtual void GiveWeapons()
	{
		string text = "DroneGun";
		// Defaults to the weapon named DroneGun when data lists none. With two entries and
		// useSecondaryWeapon set, the second is chosen; with one entry, or the flag clear, the
		// first.
		if (data.weapons != string.Empty)
		{
			List<string> list = Util.HumanListToList(data.weapons);
			text = list[(!this.useSecondaryWeapon || list.Count <= 1) ? 0 : 1];
		}
		this.mMuzzle = Util.FindChildInHierarchy(this.gameObject, "barrel");
        this.mWeapon = Main.Instance.Data.weapons[text].Create();
        // The weapon is parented to the barrel child with its local transform reset, and the owner
        // is set so the weapon can query the IShooter members.
        Util.SetParentAndReset(this.mWeapon.transform, this.mMuzzle.transform);
		this.mWeapon.SetOwner(this);
	}

	protected void DestroyEffects()
	{
		foreach (GameObject current in this.mEffects)
		{
			// Skips entries that Unity already reports as destroyed.
			if (current != null)
			{
				UnityEngine.Object.Destroy(current);
			}
		}
	}

	public override void Destroy()
	{
		this.DestroyEffects();
		// Turns the four propeller children back on, since the dying sequence hides them when it
		// throws off copies.
		new List<string>
		{
			"propeller_front_right",
			"propeller_front_left",
			"propeller_back_left",
			"propeller_back_right"
		}.ForEach(delegate(string r)
		{
			GameObject gameObject = Util.FindChildInHierarchy(this.gameObject, r);
			if (gameObject != null)
			{
				gameObject.SetActive(true);
			}
		});
		if (_iEngineSound != null)
		{
			_iEngineSound.Stop();
			_iEngineSound.Dispose();
		}
		base.Destroy();
	}

	protected override Character.CharState Specify(Character.CharState state)
	{
		// Maps the generic Staying state to Waiting, so the MovingToCover timeout in OnUpdate
		// leads into the waiting logic.
		if (state.GetType() == typeof(Character.Staying))
		{
			return new HunterKillerMini.Waiting();
		}
		return base.Specify(state);
	}

	protected override void OnEnter(Character.CharState state)
	{
		// A non-aggressive drone never shoots: when a wait starts it moves to a connected pen, or
		// removes itself if none is free.
		if (state is HunterKillerMini.Waiting && !state.interrupted && IsNonAggressive() && states != null)
		{
			if (mCurrentPen != null && mCurrentPen.HasFreeConnectors())
			{
				MoveToCover();
			}
			else
			{
				AutoDieWithOutKiller();
			}
			return;
		}
		if (state is HunterKillerMini.MovingToCover && !state.interrupted)
		{
			HunterKillerMini.MovingToCover movingToCover = (HunterKillerMini.MovingToCover)state;
			if (movingToCover.pen != null)
			{
				mCurrentPen = movingToCover.pen;
				mCurrentPen.AddCharacterToFlyPen(this);
			}
			this.place = new Vector3?(movingToCover.position);
		}
		if (state is HunterKillerMini.PreShoot && !state.interrupted)
		{
			this.aimSaved = false;
			// aimSaved is cleared so this PreShoot samples a new aim point; the sniper tracking
			// started here is stopped in OnLeave.
			Scene.Hive.StartSnipering(this, state.duration);
		}
		if (state is HunterKillerMini.Stunned && this.lastDamageInfo.stunned)
		{
			// The stun lasts for the stun time of the hit that caused it.
			state.duration = this.lastDamageInfo.stunTime;
			OnEmpStun(this.lastDamageInfo.stunTime);
		}
		if (state is HunterKillerMini.Shoot && !state.interrupted)
		{
			float num = this.plannedDamage;
			float num2;
			// The damage window for the first shot covers 3 seconds plus the lead-in phases. Later
			// shots cover the whole cycle from PostShoot onward. With dps 10, dpsFactor 1 and a 6
			// second window, 60 is planned, with the second value min(30, plannedDamage).
			if (Util.FirstOfType<HunterKillerMini.Shoot, Character.FullState>(states.xhistory) == null)
			{
				num2 = 3f + this.data.tBeforeShoot + this.data.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(true)) + this.data.tShoot;
			}
			else
			{
				num2 = this.data.tPostShoot + this.data.tAfterShoot + this.data.tCovered + this.data.tBeforeShoot + this.data.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(true)) + this.data.tShoot;
			}
			float num3 = this.data.dps * this.dpsFactor * num2;
			float num4 = Mathf.Min(num3 * 0.5f, num);
			this.PlanShooting(num3, num4, new Weapon[]
			{
				this.mWeapon
			});
		}
		if (state is Character.Dying)
		{
			foreach (KeyValuePair<LensFlare, float> current in this.flares)
			{
				UnityEngine.Object.Destroy(current.Key.gameObject);
			}
			this.flares.Clear();
			if (!this.IsNonAggressive())
			{
				// Each propeller is replaced by a free physics copy that keeps the drone's
				// velocity plus a kick of 5 in a random direction up to 90 degrees from straight
				// up. The original is hidden, and the copy gets a callback that destroys it.
				new List<string>
				{
					"propeller_front_right",
					"propeller_front_left",
					"propeller_back_left",
					"propeller_back_right"
				}.ForEach(delegate(string r)
				{
					GameObject gameObject = Util.FindChildInHierarchy(this.gameObject, r);
					if (gameObject != null)
					{
						GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject) as GameObject;
						gameObject.SetActive(false);
						gameObject2.transform.position = gameObject.transform.position;
						gameObject2.transform.rotation = gameObject.transform.rotation;
						Util.SetParent(gameObject2, null);
						gameObject2.AddComponent<MiniScript>().Charge(3f, null, null, null, delegate(MiniScript s)
						{
							UnityEngine.Object.Destroy(s.gameObject);
						});
						Rigidbody rigidbody = gameObject2.AddComponent<Rigidbody>();
						rigidbody.mass = 30f;
						rigidbody.drag = 0.1f;
						rigidbody.angularDrag = 2f;
						gameObject2.AddComponent<SphereCollider>();
						gameObject2.layer = Const.LayerRagdoll;
						rigidbody.velocity = this.velocity + Quaternion.Euler(Util.Range(0f, 90f), Util.PlusMinus(180f), 0f) * Vector3.up * 5f;
						rigidbody.angularVelocity = 180f * UnityEngine.Random.insideUnitSphere;
					}
				});
			}
			DestroyEffects();
			// Releases the pen slot so another drone can use it.
			MarkPenAsFree();
			if (_iEngineSound != null)
			{
				_iEngineSound.Stop();
			}
		}
		if (state is Character.Dead && !this.IsNonAggressive())
		{
			GameObject deathEffect = CharacterData.deathEffect;
			if (deathEffect != null)
			{
				Util.SetParent(Util.AttachInstantiated(base.transform.gameObject, deathEffect), null).AddComponent<MiniScript>().Charge(3f, null, null, null, delegate(MiniScript s)
				{
					UnityEngine.Object.Destroy(s.gameObject);
				});
			}
			Scene.Camera.Shake(0.5f, 0.055f, 20f, 3f);
			// A small explosion at the body center whose filter accepts every character.
			Util.ExplosionDealsDamage(10f, 0f, 0.1f, WeaponData.AmmoType.Jacketed, Center(), 3f, 0f, this, null, 100f, (Character character) => true, null, false);
		}
		if (state is HunterKillerMini.Vanishing)
		{
			MarkPenAsFree();
			// Vanishing skips the dying sequence and destroys the GameObject at once, after
			// freeing the pen.
			UnityEngine.Object.Destroy(gameObject);
		}
		// The base handler runs after the drone-specific handling.
		base.OnEnter(state);
	}

	protected override void OnUpdate(Character.CharState state)
	{
		if (states == null)
		{
			return;
		}
		
		if(_iEngineSound != null)
		{
			_iEngineSound.position = transform.position;
		}
		
		if (state is HunterKillerMini.Waiting && state.progress >= 1f)
		{
			// Moves on when the pen has a free connector. In war state on a non-patrol pen it
			// stays if it has just arrived, or if a roll in 0 to 10 comes up 7 or less. So it
			// leaves only when it did not just arrive and the roll is above 7.
			if (mCurrentPen.HasFreeConnectors() && !(Scene.WarStateEnabled && !mCurrentPen.IsPatrol && ((states.xhistory.FirstOrDefault<Character.FullState>() is HunterKillerMini.MovingToCover) || Util.Range(0f, 10f) <= 7f)))
			{
				MoveToCover();
				return;
			}
			if (!this.isNonAggressive)
			{
				HunterKillerMini.PreShoot preShoot = new HunterKillerMini.PreShoot();
				// Each phase length is randomized from data, and the pre-shoot time is also scaled
				// by the mission modifier.
				preShoot.duration = Util.ApplyRandomness(this.data.tPreShoot, this.data.rPreShoot) * (1f + Scene.Mission.PreShootTimeMod(true));
				HunterKillerMini.Shoot shoot = new HunterKillerMini.Shoot();
				shoot.duration = Util.ApplyRandomness(this.data.tShoot, this.data.rShoot);
				HunterKillerMini.PostShoot postShoot = new HunterKillerMini.PostShoot();
				postShoot.duration = Util.ApplyRandomness(this.data.tPostShoot, this.data.rPostShoot);
				states.Plan(new Character.FullState[]
				{
					preShoot,
					shoot,
					postShoot
				});
			}
			HunterKillerMini.Waiting waiting = new HunterKillerMini.Waiting();
			waiting.duration = Util.ApplyRandomness(this.data.tCovered, this.data.rCovered);
			states.Plan(new Character.FullState[]
			{
				waiting
			});
			// Ends the current wait so the newly planned states take over.
			states.Done();
			return;
		}
		// A move whose duration exceeds 10 is replaced by Staying, which Specify turns into
		// Waiting.
		if (state is HunterKillerMini.MovingToCover && state.duration > 10f)
		{
			states.Change(new Character.FullState[]
			{
				new Character.Staying()
			});
			return;
		}
		if (state is Character.Alive)
		{
			// num is the slow-down radius, num2 the top speed and num3 the speed change per
			// second. num4 is the time used to close the last stretch: shorter when the second
			// planned state is another MovingToCover.
			float num = 2f;
			float num2 = 7f;
			float num3 = 4f;

			float num4 = (!(states.xplan.Skip(1).FirstOrDefault<Character.FullState>() is HunterKillerMini.MovingToCover)) ? 0.5f : 0.3f;

			Vector3 vector = this.place.Value;
			// While stunned the drone holds its position, stops firing and leaves the state when
			// its time is up.
			if (state is HunterKillerMini.Stunned)
			{
				vector = base.transform.position;
				this.isShooting = false;
				if (state.progress >= 1f)
				{
					states.Done();
					return;
				}
			}
			else if (!(state is HunterKillerMini.MovingToCover))
			{
				num2 = 3f;
				num3 = 1f;
				// Each instance gets its own phase and sway direction from its hash. For hash 13:
				// 13*77 % 100 = 1, so num5 = 0.0025, and the odd hash makes the period about
				// -10.02 seconds.
				float num5 = Mathf.Abs(GetHashCode()) * 77 % 100 / 400f;
				float num6 = 10f * (float)((Mathf.Abs(GetHashCode()) % 2 != 0) ? -1 : 1) * (1f + num5 * 0.7f);
				float num7 = UnityEngine.Time.time / num6 * 2f * 3.14159274f;
				float num8 = num5 * 2f * 3.14159274f;
				// Adds a figure-eight sway in the facing plane, up to 1.5 sideways and 0.3
				// vertically. It fades in over one second after the latest MovingToCover ended.
				vector += Quaternion.FromToRotation(Vector3.forward, base.transform.forward) * (Mathf.Clamp01((UnityEngine.Time.time - Util.FirstOfType<HunterKillerMini.MovingToCover, Character.FullState>(states.xhistory).endTime) / 1f) * new Vector3(1.5f * Mathf.Cos(num7 + num8), 0.3f * Mathf.Sin(2f * num7 + num8), 0f));
			}
			UnityEngine.Debug.DrawLine(base.transform.position, vector, Color.green);
			Vector3 vector2 = vector - base.transform.position;
			this.direction = vector2.normalized;
			bool flag = vector2.magnitude > num;
			float num9 = this.speed;
			if (flag)
			{
				// Far from the target, speed eases toward num2 at num3 per second.
				this.speed = Mathf.MoveTowards(this.speed, num2, num3 * UnityEngine.Time.deltaTime);
			}
			else
			{
				// Near the target, speed is set straight to distance divided by num4: 1 unit away
				// with num4 0.5 gives speed 2.
				this.speed = Mathf.MoveTowards(this.speed, vector2.magnitude / num4, 3.40282347E+38f);
				// Arrival within 0.05 ends the move.
				if (vector2.magnitude <= 0.05f && state is HunterKillerMini.MovingToCover && !(state is HunterKillerMini.Stunned))
				{
					states.Done();
					return;
				}
			}
			base.speed = this.speed;
			float num10 = this.speed - num9;
			// Change of speed per second for this frame; the queue keeps only the last 10.
			this.accelerations.Enqueue(num10 / UnityEngine.Time.deltaTime);
			if (this.accelerations.Count > 10)
			{
				this.accelerations.Dequeue();
			}
			Vector3 vector3 = this.AimTo() - vector + Height() * Vector3.up;
			Vector3 vector4 = vector3.normalized;
			// During the shooting phases, once the aim is saved, the body faces the frozen
			// shootingTo point instead of the live target.
			if ((state is HunterKillerMini.PreShoot || state is HunterKillerMini.Shoot || state is HunterKillerMini.PostShoot) && this.aimSaved)
			{
				vector3 = this.shootingTo - vector + Height() * Vector3.up;
				vector4 = vector3.normalized;
			}
			
			// Faces the direction of travel while more than 3 units away, otherwise faces the aim
			// point.
			Vector3 dir = (vector2.magnitude > 3f) ? vector2.normalized : vector4;
			UnityEngine.Debug.DrawRay(base.transform.position, Quaternion.LookRotation(dir) * Vector3.forward, Color.red);
			Vector3 vector5 = Vector3.up;
			Vector3 a = Util.ZeroY(this.direction);
			// The average acceleration, divided by num3 and clamped to plus or minus 1, tilts the
			// up vector along the horizontal heading by up to 1.5.
			Vector3 vector6 = a.normalized * Mathf.Clamp(this.accelerations.Average() / num3 / 1f, -1f, 1f);
			UnityEngine.Debug.DrawRay(base.transform.position, vector6, Color.magenta);
			vector5 += 1.5f * vector6;
			UnityEngine.Debug.DrawRay(base.transform.position, vector5, Color.white);
			// Rotating the tilted up vector 80 degrees toward dir gives a forward that is leaned
			// by the acceleration.
			Quaternion b = Quaternion.LookRotation(Quaternion.AngleAxis(80f, Vector3.Cross(vector5, dir)) * vector5, vector5);
			UnityEngine.Debug.DrawRay(base.transform.position, b * Vector3.forward, Color.black);
			float angle = 9f;
			// Adds a slow wobble of up to 9 degrees in pitch and roll.
			Quaternion b2 = Quaternion.Euler(angle * Mathf.Sin(5f * UnityEngine.Time.time / 1.5f + 1.57079637f), 0f, angle * Mathf.Cos(4f * UnityEngine.Time.time / 1.5f));
			UnityEngine.Debug.DrawLine(base.transform.position, base.transform.position + b2 * base.transform.forward, Color.gray);
			// Turn rate in degrees per second: 90 while moving to cover, 45 otherwise.
			float d = (!(state is HunterKillerMini.MovingToCover)) ? 45f : 90f;
			if (state is HunterKillerMini.Stunned)
			{
				// A stunned drone rolls about its forward axis, and the direction flips as the
				// sine of its state time changes sign.
				base.transform.RotateAround(base.transform.forward, (float)((Mathf.Sin(0.0174532924f * state.time * 2500f) <= 0f) ? -1 : 1) * 2f * UnityEngine.Time.deltaTime);
			}
			else
			{
                // Uses the lean pitch from b unless nearly stopped, where the pitch toward dir is
                // used. Yaw always follows dir.
                base.transform.rotation = Util.MoveTowards(base.transform.rotation, b2 * Quaternion.Euler((!(this.speed < 0.1f)) ? b.eulerAngles.x : Quaternion.LookRotation(dir).eulerAngles.x, Quaternion.LookRotation(dir).eulerAngles.y, b.eulerAngles.z), d * UnityEngine.Time.deltaTime);
			}
		}

		Func<Character, bool> filter = (Character c) => Scene.FilterChar(c, true);
		// The list is rebuilt only when some entry fails the scene filter.
		if (this.enemies != null && this.enemies.Any((Character e) => !filter(e)))
		{
			this.enemies = this.enemies.Where((Character e) => filter(e)).ToList<Character>();
		}

		if ((state is HunterKillerMini.PreShoot || state is HunterKillerMini.Shoot || state is HunterKillerMini.PostShoot || state is HunterKillerMini.Waiting) && state.progress >= 1f)
		{
			states.Done();
			return;
		}
		if (state is Character.Dying && this.collidedWithSomething)
		{
			states.Done();
			this.collidedWithSomething = false;
			return;
		}
		// After death the capsule is re-enabled and the body falls at a fifth of gravity from the
		// velocity saved in OnLeave. While Dying it also tumbles 45 degrees per second.
		if (state is Character.NotAlive)
		{
			if (state is Character.Dying)
			{
				base.transform.rotation = Quaternion.AngleAxis(UnityEngine.Time.deltaTime * 45f, Util.InCircle(Util.ZeroY(base.transform.position).magnitude / 0.5f % 360f)) * base.transform.rotation;
			}
			this._capsuleCollider.enabled = true;
			this.velocity += 0.2f * Physics.gravity * UnityEngine.Time.deltaTime;
			base.transform.position += this.velocity * UnityEngine.Time.deltaTime;
		}

		if (state is HunterKillerMini.PreShoot || state is HunterKillerMini.Shoot || state is HunterKillerMini.PostShoot)
		{
			Character target = this.GetTarget();
			// The weapon reports firing only during Shoot and only with a target.
			this.isShooting = (state is HunterKillerMini.Shoot && target != null);
			if (this.IsEnemy())
			{
				if (state is HunterKillerMini.PreShoot)
				{
					// An enemy drone keeps updating the aim through PreShoot; the last value stays
					// frozen through Shoot and PostShoot.
					this.shootingTo = this.AimTo();
					this.aimSaved = true;
				}
				if (state is HunterKillerMini.PreShoot && this.aimSaved && target != null)
				{
					target.ifType<Human>(delegate(Human h)
					{
						if (!h.IsInCoverAny())
						{
							// An exposed human target ends the aiming delay at once, so the shot
							// follows on the next step.
							state.duration = 0f;
						}
					});	
				}
			}
			else
			{
				// A non-enemy drone re-aims every frame.
				this.shootingTo = this.AimTo();
			}
		}
		else
		{
			this.isShooting = false;
		}
		if (this._flyAway)
		{
			this.FlyAway();
			return;
		}
		// The base update runs last, after steering and state changes.
		base.OnUpdate(state);
    }

	protected override void OnDyingEffectsHandler()
	{
		if (!this.isNonAggressive)
		{
			GameObject gameObject = Util.AttachInstantiated(base.gameObject, "FxExplosion_HKMini_Explosion");
			gameObject.AddComponent<MiniScript>().Charge(3f, null, null, null, delegate(MiniScript s)
			{
				UnityEngine.Object.Destroy(s.gameObject);
			});
			GameObject gameObject2 = Util.AttachInstantiated(base.gameObject, "DroneDying");
			// Added to mEffects so DestroyEffects removes them with the engine effects.
			this.mEffects.Add(gameObject);
			this.mEffects.Add(gameObject2);
			using (Glu.SoundManager.ISoundEffect soundEffect = Glu.SoundManager.SoundManager.Instance.GetEffect("HKA_explosion"))
			{
				if (soundEffect != null)
				{
					soundEffect.Play(base.transform.position);
				}
			}
		}
	}

	protected override void OnLeave(Character.CharState state)
	{
		if (state is HunterKillerMini.MovingToCover && !state.interrupted)
		{
			// Carries the travel speed into velocity. If that is zero, a random horizontal unit
			// vector is used so the fall and debris still move.
			this.velocity = this.speed * this.direction;
			this.velocity = ((this.velocity.magnitude != 0f) ? this.velocity : (1f * Util.RandomInCircle()));
		}
		this.isShooting = false;
		if (state is HunterKillerMini.PreShoot)
		{
			// Matches the StartSnipering call made when PreShoot was entered.
			Scene.Hive.StopSnipering(this);
		}
		if (state is HunterKillerMini.Stunned)
		{
			OnEmpStunFinish();
		}
		base.OnLeave(state);
	}

	/// <summary>
	/// The aim point varies over time. A target covered by a DestructibleObject gives a point near
	/// its remaining elements, between -0.2 and 0.4 up. Other destructible cover gives a point
	/// sweeping from the target toward the destructible at the target's height. Cover without
	/// destructibles gives 0.3 to 0.65 of the target's height, and an uncovered target 0.5 to 0.85.
	/// With no target it falls back to the side's fighting position, 0.9 up.
	/// </summary>
	private Vector3 AimTo()
	{
		Character target = this.GetTarget();
		if (target != null)
		{
			Cover cover = null;
			Human human = target as Human;
			if (human != null)
			{
				Human human2 = human;
				if (human2.IsCoveredIn())
				{
					cover = human2.GetCover();
					if (cover != null && cover.GetDestructibles().Count > 0)
					{
						Destructible destructible = cover.GetDestructibles().FirstOrDefault<Destructible>();
						if (destructible)
						{
							DestructibleObject destructibleObject = destructible as DestructibleObject;
							if (destructibleObject != null)
							{
								return destructibleObject.GetRemainingElementsCenter() + Vector3.up * Util.PingPong(UnityEngine.Time.time, 6f, -0.2f, 0.4f, true);
							}
							Vector3 a = target.Center();
							Vector3 center = destructible.center;
							center.y = a.y;
							return a + (center - a) * Util.PingPong(UnityEngine.Time.time, 6f, 0f, 1f, true);
						}
					}
					else
					{
						return target.PartialHeight(Util.PingPong(UnityEngine.Time.time, 6f, 0.3f, 0.65f, true));
					}
				}
			}
			return target.PartialHeight(Util.PingPong(UnityEngine.Time.time, 6f, 0.5f, 0.85f, true));
		}
		return Scene.Mission.FightingPos(this.IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Player) + Vector3.up * 0.9f;
	}

	private Character GetTarget()
	{
		return Hive.GetTargetPlayers(this, this.mTargetOverrridePercentage);
	}

	public virtual void OnWeaponShot()
	{
	}

	/// <summary>
	/// The weapon argument is not used; the drone has one weapon.
	/// </summary>
	public bool IsActuallyShooting(Weapon weapon)
	{
		return this.isShooting;
	}

	public Vector3 ShootingTo()
	{
		return this.shootingTo;
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		// The barrel index is ignored; every shot comes from the single barrel child.
		return this.mMuzzle.transform;
	}

	public bool IsInCover()
	{
		return false;
	}

	public bool IsMovingToPlace()
	{
		return state is HunterKillerMini.MovingToCover;
	}

	protected override void OnHurt()
	{
		// A stun hit lengthens an active stun by the new stun time or interrupts into Stunned, and
		// skips the base hurt handling.
		if (this.CanBeStunned(this.lastDamageInfo) && this.lastDamageInfo.stunned)
		{
			if (state is HunterKillerMini.Stunned)
			{
				state.duration += this.lastDamageInfo.stunTime;
			}
			else
			{
				this.states.Interrupt(new Character.FullState[]
				{
					new HunterKillerMini.Stunned()
				});
			}
			return;
		}
		base.OnHurt();
	}

	public override void OnControllerColliderHit(ControllerColliderHit hit)
	{
		// Once the capsule touches an obstacle or hittable layer, collisions with that collider
		// are ignored, so the drone passes through it.
		if ((1 << hit.collider.gameObject.layer & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)
		{
			Physics.IgnoreCollision(this._capsuleCollider, hit.collider);
		}
		// During Dying any controller hit ends the fall on the next update.
		if (state is Character.Dying)
		{
			this.collidedWithSomething = true;
		}
	}

	private void OnStageCompleted(int stage)
	{
	}

	/// <summary>
	/// For each player cover, checks whether the position lies inside its yaw limits and the
	/// camera's pitch limits narrowed by 5 degrees. It returns false at the first failure and true
	/// when there are no covers.
	/// </summary>
	private bool IsWithinShooting(Vector3 position)
	{
		Vector3 translation = 1.5f * Vector3.up;
		foreach (PlayerCover playerCover in Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission.CoverFilter.Player))
		{
			Quaternion lhs = Quaternion.FromToRotation(Quaternion.Euler(0f, playerCover.angleConstraintDirection, 0f) * playerCover.outside.forward, position - (playerCover.outside.position + translation));
			Vector2 angleYConstraints = playerCover.GetAngleYConstraints(false);
			Quaternion quaternion = Quaternion.Euler(0f, angleYConstraints.x, 0f);
			Quaternion quaternion2 = Quaternion.Euler(0f, angleYConstraints.y, 0f);
			Quaternion quaternion3 = lhs * Quaternion.Inverse(quaternion);
			if (Util.NormAngle(quaternion3.eulerAngles.y) < 0f)
			{
				return false;
			}
			Quaternion quaternion4 = lhs * Quaternion.Inverse(quaternion2);
			if (Util.NormAngle(quaternion4.eulerAngles.y) > 0f)
			{
				return false;
			}
			Quaternion quaternion5 = Quaternion.Euler(this.Scene.Camera.minPitchAngle.Min() + 5f, 0f, 0f);
			Quaternion quaternion6 = Quaternion.Euler(this.Scene.Camera.maxPitchAngle.Max() - 5f, 0f, 0f);
			Quaternion quaternion7 = lhs * Quaternion.Inverse(quaternion5);
			if (Util.NormAngle(quaternion7.eulerAngles.x) < 0f)
			{
				return false;
			}
			if (Util.NormAngle((lhs * Quaternion.Inverse(quaternion6)).eulerAngles.x) > 0f)
			{
				return false;
			}
		}
		return true;
	}

	protected void MarkPenAsFree()
	{
		if (this.mCurrentPen != null)
		{
			this.mCurrentPen.RemoveCharacter(this);
		}
	}

	private void MoveToCover()
	{
		// Picks a random connected pen and leaves the current one before switching. The new pen is
		// registered when MovingToCover is entered.
		HdPen hdPen = this.mCurrentPen.GetRandomConnector() as HdPen;
		HdDebug.Assert(hdPen != null, " no connector to current pen" + this.mCurrentPen.name);
		this.mCurrentPen.RemoveCharacter(this);
		this.states.Change(new Character.FullState[]
		{
			new HunterKillerMini.MovingToCover(hdPen)
		});
	}

	private void FlyAway()
	{
	}

	protected override float GetDyingDuration()
	{
		return 5f;
	}

	public bool WillShoot()
	{
		// True when a Shoot is planned or the most recent history entry is a Shoot.
		return Util.FirstOfType<HunterKillerMini.Shoot, Character.FullState>(this.states.xplan) != null || Util.FirstOfType<HunterKillerMini.Shoot, Character.FullState>(this.states.xhistory.Take(1)) != null;
	}

	public override void Scan(float damageModifier, bool scanExplosivePoints)
	{
		// A scan applies only once per drone.
		if (this.IsScanned())
		{
			return;
		}
		// The weak spot is the first BoxCollider found among the children; when explosive points
		// are requested, there is a 15 percent chance it becomes explosive.
		this._weakSpot = this.gameObject.GetComponentInChildren<BoxCollider>();
		this._weakSpotDamageModifier = damageModifier;
		if (scanExplosivePoints && Util.Chance(15f))
		{
			this._weakSpotIsExplosive = true;
		}
		base.Scan(damageModifier, scanExplosivePoints);
	}

	public override Collider GetWeakSpot()
	{
		return this._weakSpot;
	}

	public override int GetWeakSpotHits()
	{
		return this._weakSpotHits;
	}

	public override bool WeakSpotIsExplosive()
	{
		return this._weakSpotIsExplosive;
	}

	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		// Non-aggressive drones take no damage.
		if (this.IsNonAggressive())
		{
			return 0f;
		}
		if (info is HitInfo)
		{
			HitInfo hitInfo = info as HitInfo;
			// A weak-spot hit multiplies the damage by the scan modifier. It also counts the hit
			// for the drone and the mission, plays a sound and shows a status message.
			if (hitInfo.hitObject && Character.IsWeakSpotHit(this._weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance))
			{
				damage *= this._weakSpotDamageModifier;
				this._weakSpotHits++;
				Main.Instance.Statistics.missionStatistics.weakSpotHits++;
				Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
				if (this._status != null)
				{
					this._status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Singleton<HdLocalizationManager>.Instance.Localize("Critical Hit!"));
				}
			}
		}
		return base.ModifyDamage(damage, info);
	}

	private void SetMissionAccuracy()
	{
		if (this.mWeapon != null)
		{
			// Copies the mission's enemy accuracy modifier to the weapon, so GiveWeapons must have
			// run first.
			this.mWeapon.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
		}
		else
		{
			HdDebug.Error("Weapon should not be null !!! ");
		}
	}
}
