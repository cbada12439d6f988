/*
 * Controls a ranged enemy that patrols waypoints and fires in bursts at the victim reported by
 * AIUtils. The static shootingGuard lets only one guard hold the firing turn while it is alive and
 * enabled. Timing works as a countdown: shootingProcess counts down the pause, firing continues
 * until it passes -shootingLimit, and then both are rerolled. Aim chases the victim through a lazy
 * lerp, leads it by its platform velocity, and adds a decaying wobble after each new victim or
 * stagger. When the guard rides a vehicle, it uses the vehicle's weapon and floats along special
 * waypoints; fear overrides all movement.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Weapons;
using System;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.AI
{
	[RequireComponent(typeof(WaypointFollower))]
	public class GuardController : MovementController
	{
		/// <summary>
		/// The four burst settings feed UnityEngine.Random.Range(min, max) in frames; the integer
		/// overload excludes max, so the default pause is 40 to 399 frames.
		/// </summary>
		[SerializeField]
		private int shootingTime = 5;
		[SerializeField]
		private int shootingTimeRandom = 20;
		[SerializeField]
		private int shootingPause = 40;
		[SerializeField]
		private int shootingPauseRandom = 400;
		[SerializeField]
		private float minDistanceToEnemy = 40f;
		/// <summary>
		/// Horizontal and vertical reach used to normalise the victim offset; the victim is in
		/// range inside this ellipse.
		/// </summary>
		private float maxShootingDistanceX = 140f;
		private float maxShootingDistanceY = 94f;
		/// <summary>
		/// Wobble strength: reset to 6 on a new victim or stagger, reduced by 0.1 per UpdateAim, 0
		/// for passengers.
		/// </summary>
		private float shootingRandom = 6f;
		private WaypointFollower guard;
		private PlatformerActor guardActor;
		private AIUtils aiUtils;
		[SerializeField]
		private Fear fear;
		[SerializeField]
		private OthersDetector others;
		private const float vehicleDistanceToEnemy = 70f;
		[SerializeField]
		private bool disableStandingOnVictim;
		[SerializeField]
		private bool floatToTarget;
		private float lastLaughter;
		private const int lockTargetFramesDelay = 6;
		private const float shootingRandomMax = 6f;
		private float shootingRandomOffset;
		private float targetDistance;
		private Vector2 targetPosition = Vector2.zero;
		/// <summary>
		/// Fraction of the gap to the victim that targetPosition closes per frame, scaled by
		/// difficulty in Awake.
		/// </summary>
		private float targetLaziness = 0.13f;
		private PlatformerActor oldVictim;
		/// <summary>
		/// Shared by all guards: the one currently allowed to fire.
		/// </summary>
		private static GuardController shootingGuard = null;
		private Transform debugAim;
		private int shootingProcess;
		private int shootingLimit;
		private const int maxLoosingTargetCooloff = 40;
		/// <summary>
		/// Frames that the aim stays on the last target after losing it; refilled to 40 while a
		/// victim exists.
		/// </summary>
		private int loosingTargetCooloff;

		private void Awake()
		{
			this.guard = base.GetComponent<WaypointFollower>();
			this.guard.isFloating = this.floatToTarget;
			this.guardActor = base.GetComponent<PlatformerActor>();
			this.fear = base.GetComponent<Fear>();
			this.aiUtils = base.GetComponent<AIUtils>();
			this.feed.isAbsoluteAim = true;
			this.feed.interact = false;
			// Random phase from 0 to 2π so that guards wobble out of step.
			this.shootingRandomOffset = 6.28318548f * UnityEngine.Random.value;
			this.shootingPause = (int)((float)this.shootingPause * ConstSettingsManager.GetDifficultyReactionTimeMultiplier());
			this.shootingPauseRandom = (int)((float)this.shootingPauseRandom * ConstSettingsManager.GetDifficultyReactionTimeMultiplier());
			this.shootingProcess = UnityEngine.Random.Range(this.shootingPause, this.shootingPauseRandom);
			this.shootingLimit = UnityEngine.Random.Range(this.shootingTime, this.shootingTimeRandom);
			this.targetLaziness *= ConstSettingsManager.GetDifficultyAimSpeedMultiplier();
		}

		private void Start()
		{
			bool flag = this.guardActor.DefaultWeapon == WeaponName.RAILGUN;
			if (flag)
			{
				// Start runs after Awake, so a railgun guard overrides the rolled values: a fixed
				// 90-frame burst after a 30-frame pause, with no difficulty scaling.
				this.shootingLimit = (this.shootingTime = (this.shootingTimeRandom = 90));
				this.shootingProcess = (this.shootingPause = (this.shootingPauseRandom = 30));
				this.targetLaziness = 0.07f * ConstSettingsManager.GetDifficultyAimSpeedMultiplier();
			}
		}

		private void OnEnable()
		{
			this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.OnLoseVictim), 0.1f);
		}

		private void OnSenseNewVictim(PlatformerActor newVictim)
		{
			// With a flamethrower, AIUtils is told it cannot delay losing the victim.
			this.aiUtils.canDelayLosing = (this.guardActor.weapon == null || this.guardActor.weapon.weaponName != WeaponName.FLAMETHROWER);
			this.shootingProcess = UnityEngine.Random.Range(this.shootingPause, this.shootingPauseRandom);
			this.guard.ClearMemory();
			this.shootingRandom = 6f;
			bool flag = this.disableStandingOnVictim;
			if (flag)
			{
				this.guard.Standing = false;
			}
		}

		private void OnLoseVictim()
		{
		}

		private void OnStagger()
		{
			this.shootingRandom = 6f;
			this.aiUtils.currentVictim = null;
			this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.OnLoseVictim), 0.8f);
			// A staggered guard gives up the firing turn, drops its victim, senses again with 0.8,
			// and lets its weapon react to the stagger.
			bool flag = GuardController.shootingGuard == this;
			if (flag)
			{
				GuardController.shootingGuard = null;
			}
			this.InterruptWeapon();
		}

		private void OnBurnStagger()
		{
			this.shootingRandom = 6f;
			this.aiUtils.currentVictim = null;
			this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.OnLoseVictim), 0.8f);
			bool flag = GuardController.shootingGuard == this;
			if (flag)
			{
				GuardController.shootingGuard = null;
			}
			this.InterruptWeapon();
		}

		private void InterruptWeapon()
		{
			bool flag = this.guardActor != null && this.guardActor.weapon != null;
			if (flag)
			{
				// DontRequireReceiver makes this a no-op for weapons without an OnStagger handler.
				this.guardActor.weapon.SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
			}
		}

		public override void Update()
		{
			this.feed.shoot = false;
			this.feed.melee = false;
			bool flag = this.aiUtils.currentVictim != null;
			if (flag)
			{
				this.loosingTargetCooloff = 40;
				// oldVictim holds last frame's victim, so a passenger melees on the first frame of
				// a new victim.
				bool flag2 = this.guardActor.IsPassenger && this.oldVictim == null;
				if (flag2)
				{
					this.feed.melee = true;
				}
				// Example: dx 70 and dy 47 normalise to (0.5, 0.5), length about 0.71, which is in
				// range; dx 150 gives above 1, which is out of range.
				Vector2 vector = this.guardActor.SightPosition - this.aiUtils.currentVictim.SightPosition;
				vector.x /= this.maxShootingDistanceX;
				vector.y /= this.maxShootingDistanceY;
				this.targetDistance = vector.magnitude;
				bool flag3 = this.targetDistance <= 1f;
				if (flag3)
				{
					this.targetPosition = Vector2.Lerp(this.targetPosition, this.aiUtils.currentVictim.SightPosition, this.guardActor.IsPassenger ? 1f : this.targetLaziness);
					// The turn is free if nobody holds it, this guard holds it, or the holder is
					// disabled or dead.
					bool flag4 = GuardController.shootingGuard == null || GuardController.shootingGuard == this || !GuardController.shootingGuard.guardActor.enabled || GuardController.shootingGuard.guardActor.IsDead;
					if (flag4)
					{
						this.shootingProcess--;
						// Example: with shootingProcess 100 and limit 10, the guard fires when the
						// value reaches 0 and keeps firing down to -11, which is 12 frames, then
						// rerolls and frees the turn.
						bool flag5 = this.shootingProcess <= 0 && (this.guardActor.IsPassenger || this.guardActor.weapon != null);
						if (flag5)
						{
							Weapon weapon = this.guardActor.IsPassenger ? this.guardActor.vehicle.Weapon : this.guardActor.weapon;
							if (weapon.fireMode == Weapon.FireMode.SEMI_AUTO)
							{
								// Semi-auto weapons fire only on even frames, so the trigger is
								// released every other frame.
								this.feed.shoot = GameManager.LevelFrames % 2L == 0L;
							}
							else
							{
								// A vehicle weapon fires only when the vehicle reports a clear
								// shot at the victim's centre.
								this.feed.shoot = !this.guardActor.IsPassenger || this.guardActor.vehicle.IsWeaponClear(this.aiUtils.currentVictim.CenterPosition);
							}
							GuardController.shootingGuard = this;
						}
						bool flag6 = this.shootingProcess < -this.shootingLimit;
						if (flag6)
						{
							this.shootingProcess = UnityEngine.Random.Range(this.shootingPause, this.shootingPauseRandom);
							this.shootingLimit = UnityEngine.Random.Range(this.shootingTime, this.shootingTimeRandom);
							GuardController.shootingGuard = null;
						}
					}
				}
			}
			else
			{
				bool flag7 = GuardController.shootingGuard == this;
				if (flag7)
				{
					GuardController.shootingGuard = null;
				}
				bool flag8 = this.loosingTargetCooloff > 0;
				if (flag8)
				{
					// The cooloff only counts down with no weapon, or while the weapon allows
					// auto-switching or has no such check. This holds the aim on the last target until then.
					bool flag9 = this.guardActor.weapon == null || this.guardActor.weapon.canAutoSwitch == null || this.guardActor.weapon.canAutoSwitch();
					if (flag9)
					{
						this.loosingTargetCooloff--;
					}
				}
			}
			// Movement is cleared after the shooting logic; fear returns early, so oldVictim is
			// not updated on fear frames.
			this.feed.moveLeft = false;
			this.feed.moveRight = false;
			this.feed.jump = false;
			this.feed.jumpOff = false;
			bool flag10 = this.fear != null && this.fear.isFear;
			if (flag10)
			{
				this.fear.ChangeFeed(ref this.feed);
				return;
			}
			else
			{
				bool isPassenger = this.guardActor.IsPassenger;
				if (isPassenger)
				{
					this.guard.UseWaypoints(WaypointManager.GroupType.SPECIAL_ENEMY, 30f);
					bool flag11 = this.guard.CurrentWaypoint != null;
					if (flag11)
					{
						bool flag12 = this.aiUtils.currentVictim != null;
						if (flag12)
						{
							// Passengers stop 70 units from the victim, the value of
							// vehicleDistanceToEnemy.
							this.aiUtils.FloatToTarget(this.feed, this.aiUtils.currentVictim.SightPosition, 70f);
						}
						else
						{
							this.aiUtils.FloatToTarget(this.feed, this.guard.CurrentWaypoint.Position, 0f);
						}
					}
					this.shootingRandom = 0f;
				}
				else
				{
					bool flag13 = !this.guard.Standing;
					if (flag13)
					{
						this.guard.UseWaypoints();
					}
					// With a chainsaw, a guard chases its victim even while Standing or without a
					// waypoint.
					bool flag14 = this.aiUtils.currentVictim != null && this.guardActor.weapon != null && this.guardActor.weapon.weaponName == WeaponName.CHAINSAW;
					bool flag15 = flag14 || (!this.guard.Standing && this.guard.CurrentWaypoint != null);
					if (flag15)
					{
						bool flag16 = this.aiUtils.currentVictim != null;
						if (flag16)
						{
							bool flag17 = this.floatToTarget;
							if (flag17)
							{
								this.aiUtils.FloatToTarget(this.feed, this.aiUtils.currentVictim.SightPosition, this.minDistanceToEnemy);
							}
							else
							{
								this.aiUtils.WalkToTarget(this.feed, this.aiUtils.currentVictim.SightPosition, this.minDistanceToEnemy);
							}
							// Nearby allies push the guard apart after the approach flags are set.
							bool flag18 = this.others != null && this.others.IsNearSomeoneElse();
							if (flag18)
							{
								this.others.Repel(this.feed);
							}
						}
						else
						{
							bool flag19 = this.floatToTarget;
							if (flag19)
							{
								this.aiUtils.FloatToTarget(this.feed, this.guard.CurrentWaypoint.Position, 0f);
							}
							else
							{
								this.aiUtils.JumpToTarget(this.feed, this.guard.CurrentWaypoint.Position);
								this.aiUtils.WalkToTarget(this.feed, this.guard.CurrentWaypoint.Position, 0f);
							}
						}
					}
				}
				// The object cast compares the raw reference, skipping UnityEngine.Object's
				// overloaded null check.
				bool flag20 = (object)this.aiUtils.currentVictim != null && this.aiUtils.currentVictim.IsDead;
				if (flag20)
				{
					// Laughs at most once every 2 seconds, with a 20% chance per frame; the dead
					// victim is then dropped.
					bool flag21 = Time.time - this.lastLaughter > 2f && UnityEngine.Random.value > 0.8f;
					if (flag21)
					{
						this.guardActor.Laugh();
						this.lastLaughter = Time.time;
					}
					this.aiUtils.currentVictim = null;
				}
			}
			this.oldVictim = this.aiUtils.currentVictim;
		}

		public override void UpdateAim()
		{
			bool flag = this.aiUtils.currentVictim != null;
			if (flag)
			{
				this.feed.isAbsoluteAim = true;
				this.feed.aim = this.targetPosition;
				// Leads the victim by 6 times its platform velocity.
				this.feed.aim += this.aiUtils.currentVictim.platformer.PlatformVelocity * 6f;
				bool flag2 = this.shootingRandom > 0f;
				if (flag2)
				{
					Vector2 vector = this.targetPosition - this.guardActor.SightPosition;
					// num is how far the lagging aim sits sideways from the victim across the line
					// of fire; that lag is taken off the wobble radius.
					float num = Mathf.Abs(Vector2.Dot(new Vector2(vector.y, -vector.x).normalized, this.targetPosition - this.aiUtils.currentVictim.SightPosition));
					// Example: strength 6 at targetDistance 0.5 gives radius 3; with a lag of 1,
					// the wobble is 2 units.
					float num2 = this.shootingRandom * this.targetDistance;
					// The different frequencies on the x and y axes trace a looping pattern around
					// the aim point.
					this.feed.aim += new Vector2(Mathf.Cos(Time.time * 10f + this.shootingRandomOffset), Mathf.Sin(1.3f * (Time.time * 10f + this.shootingRandomOffset))) * Mathf.Max(0f, num2 - num);
					this.shootingRandom -= 0.1f;
					bool flag3 = this.shootingRandom <= 0f;
					if (flag3)
					{
						this.shootingRandom = 0f;
					}
				}
				bool flag4 = this.guardActor.vehicle == null;
				if (flag4)
				{
					// On foot the guard faces its aim; an equal x keeps the current direction.
					bool flag5 = this.feed.aim.x < this.guardActor.SightPosition.x;
					if (flag5)
					{
						this.guardActor.Direction = CharacterDirection.LEFT;
					}
					else
					{
						bool flag6 = this.feed.aim.x > this.guardActor.SightPosition.x;
						if (flag6)
						{
							this.guardActor.Direction = CharacterDirection.RIGHT;
						}
					}
				}
			}
			else
			{
				// While the cooloff runs, feed.aim keeps its last absolute value.
				bool flag7 = this.loosingTargetCooloff == 0;
				if (flag7)
				{
					this.feed.isAbsoluteAim = false;
					bool flag8 = this.guardActor.vehicle == null;
					if (flag8)
					{
						bool moveLeft = this.feed.moveLeft;
						if (moveLeft)
						{
							this.aiUtils.UpdateDirection(CharacterDirection.LEFT);
						}
						bool moveRight = this.feed.moveRight;
						if (moveRight)
						{
							this.aiUtils.UpdateDirection(CharacterDirection.RIGHT);
						}
					}
					else
					{
						this.guardActor.Direction = this.guardActor.vehicle.Direction;
					}
					bool flag9 = this.loosingTargetCooloff == 0;
					if (flag9)
					{
						this.feed.aim = Vector2.right * (float)this.guardActor.Direction;
						// targetPosition is placed one unit ahead, so the next lerp starts from
						// the forward aim.
						this.targetPosition = this.guardActor.SightPosition + this.feed.aim;
					}
				}
			}
		}
	}
}
