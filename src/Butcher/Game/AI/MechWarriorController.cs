/*
 * Runs a heavy walker enemy whose attack cycle is a coroutine, while Update reads the current
 * AIState each frame. The walker moves, fires missiles or melees according to that state. A sensed
 * victim starts the cycle. Each pass selects the missile, sets its homing target, stays in ATTACK
 * until one shot is counted, follows for 1–4 seconds and patrols for 0.5–2 seconds. Losing the
 * victim stops the coroutine and returns to waypoints. Facing changes are limited to one per
 * second and weapon switches to one per 0.2 seconds. The walker explodes its own body on its kill
 * event.
 */
using System;
using System.Collections;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Weapons;
using UnityEngine;

namespace Butcher.Game.AI
{
	public class MechWarriorController : MovementController
	{
		private const int shootDelay = 40;
		private const int shootTele = 15;
		private const float weaponSwitchDelay = 0.2f;
		private const float directionSwitchDelay = 1f;
		/// <summary>
		/// Negative infinity lets the first switch happen at once.
		/// </summary>
		private float lastWeaponSwitchTime = float.NegativeInfinity;
		private float lastDirectionSwitchTime = float.NegativeInfinity;
		private PlatformerActor guardActor;
		private WaypointFollower follower;
		private PlatformerActor lastTarget;
		private AIUtils aiUtils;
		[SerializeField]
		private HeavyWalker heavyWalker;
		[HideInInspector]
		public bool suspended;
		private int shots;
		private int shootTime;
		private MechWarriorController.AIState aiState;
		private Coroutine aiStatesCoroutine;
		private LayerMask enemyLayer;
		private Vector2 ownPos;
		private Vector2 targetPos;
		private float distance;
		private bool isTargetVisible;
		private IEnumerator aiStates;

		private void Awake()
		{
			// A bit mask, as it is ORed into the raycast mask below.
			this.enemyLayer = LayerMask.GetMask("Enemy");
			this.guardActor = base.GetComponent<PlatformerActor>();
			this.follower = base.GetComponent<WaypointFollower>();
			this.aiUtils = base.GetComponent<AIUtils>();
			this.feed.isAbsoluteAim = true;
			this.feed.interact = false;
			this.shots = 0;
			this.shootTime = 0;
			this.aiState = MechWarriorController.AIState.WAYPOINTS;
			// Registers on this actor's own kill event, so its death explodes the body.
			this.guardActor.OnEvent("kill", new EventCallback(this.OnKill));
			this.guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_MISSILE);
			// Awake selects the missile; Start later adds the flamer as well.
			this.guardActor.SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(WeaponName.SPECIAL_MECH_MISSILE));
		}

		private void OnKill(EventObject sender, object data)
		{
			this.guardActor.ExplodeTheBody();
		}

		private void OnEnable()
		{
			this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.OnLoseVictim), 0.1f);
		}

		private void Start()
		{
			this.guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_FLAMER);
			this.guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_MISSILE);
		}

		private void OnSenseNewVictim(PlatformerActor newVictim)
		{
			this.lastTarget = newVictim;
			// The coroutine starts only once; later senses only replace the target.
			bool flag = this.aiStatesCoroutine == null;
			if (flag)
			{
				this.aiStatesCoroutine = base.StartCoroutine(this.AIStatesCoroutine());
			}
		}

		/// <summary>
		/// lastTarget is kept, so Update and UpdateAim still read the last victim after it is lost.
		/// </summary>
		private void OnLoseVictim()
		{
			bool flag = this.aiStatesCoroutine != null;
			if (flag)
			{
				base.StopCoroutine(this.aiStatesCoroutine);
				this.aiStatesCoroutine = null;
			}
			this.aiState = MechWarriorController.AIState.WAYPOINTS;
		}

		private void OnStagger()
		{
		}

		public override void Update()
		{
			this.feed.shoot = false;
			this.feed.melee = false;
			this.feed.moveLeft = false;
			this.feed.moveRight = false;
			this.feed.jump = false;
			this.feed.jumpOff = false;
			bool flag = this.suspended;
			if (!flag)
			{
				bool flag2 = this.lastTarget != null;
				this.ownPos = this.guardActor.CenterPosition;
				this.targetPos = Vector2.zero;
				this.distance = float.PositiveInfinity;
				this.isTargetVisible = false;
				bool flag3 = this.aiState == MechWarriorController.AIState.WAYPOINTS;
				if (flag3)
				{
					this.follower.UseWaypoints();
					bool flag4 = this.follower.CurrentWaypoint != null;
					if (flag4)
					{
						this.KeepDistance(this.follower.CurrentWaypoint.Position, 8f);
					}
				}
				bool flag5 = flag2;
				if (flag5)
				{
					this.targetPos = this.lastTarget.CenterPosition;
					this.distance = (this.targetPos - this.ownPos).magnitude;
					// A 3D raycast from the walker to the target; a hit on level obstacles or the
					// Enemy layer counts as not visible.
					this.isTargetVisible = !Physics.Raycast(this.ownPos, this.targetPos - this.ownPos, this.distance, GameManager.levelObstacleMask | this.enemyLayer);
					// Within 12 units melee overrides every state.
					bool flag6 = this.distance < 12f;
					if (flag6)
					{
						this.feed.melee = true;
						this.feed.shoot = false;
					}
					else
					{
						MechWarriorController.AIState aiState = this.aiState;
						if (aiState != MechWarriorController.AIState.FOLLOWING)
						{
							if (aiState == MechWarriorController.AIState.ATTACK)
							{
								// Beyond 32 units shootTime counts frames: 0–24 move to stay 40
								// away, 25–39 stand, and at 40 a shot is counted even if the
								// target is hidden, and the counter restarts at 1.
								bool flag7 = this.distance > 32f;
								if (flag7)
								{
									bool flag8 = this.shootTime >= 25;
									if (flag8)
									{
										bool flag9 = this.shootTime >= 40;
										if (flag9)
										{
											this.feed.shoot = this.isTargetVisible;
											this.shots++;
											this.shootTime = 0;
										}
									}
									else
									{
										this.KeepDistance(this.targetPos, 40f);
									}
									this.shootTime++;
								}
								else
								{
									this.KeepDistance(this.targetPos, 40f);
									// Closer than 32 the walker backs off, and the counter is
									// capped at 25 so no shot is fired.
									this.shootTime = Math.Min(25, this.shootTime);
								}
							}
						}
						else
						{
							bool isTargetVisible = this.isTargetVisible;
							if (isTargetVisible)
							{
								// FOLLOWING approaches to within 4 units, but only while the
								// target is visible.
								this.KeepDistance(this.targetPos, 4f);
							}
						}
					}
				}
				bool isTargetVisible2 = this.isTargetVisible;
				if (isTargetVisible2)
				{
					bool flag10 = this.targetPos.x < this.guardActor.SightPosition.x;
					if (flag10)
					{
						this.SwitchDirection(CharacterDirection.LEFT);
					}
					else
					{
						bool flag11 = this.targetPos.x > this.guardActor.SightPosition.x;
						if (flag11)
						{
							this.SwitchDirection(CharacterDirection.RIGHT);
						}
					}
				}
			}
		}

		/// <summary>
		/// Outside the ±rangeX band around the target it walks toward it, and inside the band it
		/// walks away. Example: a range of 40 with the target at 100 and the walker at 30 gives
		/// moveRight. While the target is hidden, the walker faces the way it walks.
		/// </summary>
		private void KeepDistance(Vector2 targetPos, float rangeX)
		{
			bool flag = Mathf.Abs(targetPos.x - this.ownPos.x) > rangeX;
			if (flag)
			{
				bool flag2 = this.ownPos.x < targetPos.x - rangeX;
				if (flag2)
				{
					this.feed.moveRight = true;
					bool flag3 = !this.isTargetVisible;
					if (flag3)
					{
						this.SwitchDirection(CharacterDirection.RIGHT);
					}
				}
				bool flag4 = this.ownPos.x > targetPos.x + rangeX;
				if (flag4)
				{
					this.feed.moveLeft = true;
					bool flag5 = !this.isTargetVisible;
					if (flag5)
					{
						this.SwitchDirection(CharacterDirection.LEFT);
					}
				}
			}
			else
			{
				// Inside the band both tests hold except exactly at an edge, so both movement
				// flags are set.
				bool flag6 = this.ownPos.x > targetPos.x - rangeX;
				if (flag6)
				{
					this.feed.moveLeft = true;
					bool flag7 = !this.isTargetVisible;
					if (flag7)
					{
						this.SwitchDirection(CharacterDirection.LEFT);
					}
				}
				bool flag8 = this.ownPos.x < targetPos.x + rangeX;
				if (flag8)
				{
					this.feed.moveRight = true;
					bool flag9 = !this.isTargetVisible;
					if (flag9)
					{
						this.SwitchDirection(CharacterDirection.RIGHT);
					}
				}
			}
		}

		private IEnumerator AIStatesCoroutine()
		{
			while (true)
			{
				this.SwitchToMissile();
				bool flag = this.lastTarget != null;
				if (flag)
				{
					// The homing offset points from the target's transform to its sight point.
					this.guardActor.weapon.SetHomingTarget(this.lastTarget.transform, this.lastTarget.SightPosition3 - this.lastTarget.transform.position);
				}
				this.shootTime = 0;
				this.shots = 0;
				this.aiState = MechWarriorController.AIState.ATTACK;
				// shots is raised by Update in ATTACK; the loop waits one frame at a time until
				// the first counted shot.
				while (this.shots < 1)
				{
					yield return null;
				}
				this.aiState = MechWarriorController.AIState.FOLLOWING;
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f));
				this.aiState = MechWarriorController.AIState.WAYPOINTS;
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
			}
		}

		private bool IsFacingForward()
		{
			return (this.lastTarget != null) ? ((int)this.guardActor.Direction * Mathf.Abs(this.lastTarget.SightPosition.x - this.guardActor.SightPosition.x) > 0f) : false;
		}

		private void SwitchDirection(CharacterDirection newDir)
		{
			// Turns only when the direction differs and at least 1 second has passed since the
			// last turn.
			bool flag = Time.time > this.lastDirectionSwitchTime + 1f && this.guardActor.Direction != newDir;
			if (flag)
			{
				this.guardActor.Direction = newDir;
				this.lastDirectionSwitchTime = Time.time;
			}
		}

		private void SwitchToMissile()
		{
			// Within 0.2 seconds of the last switch the request is dropped; a switch also restarts
			// shootTime.
			bool flag = Time.time < this.lastWeaponSwitchTime + 0.2f;
			if (!flag)
			{
				bool flag2 = this.guardActor.weapon.weaponName == WeaponName.SPECIAL_MECH_FLAMER;
				if (flag2)
				{
					this.guardActor.SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(WeaponName.SPECIAL_MECH_MISSILE));
					this.shootTime = 0;
					this.lastWeaponSwitchTime = Time.time;
				}
			}
		}

		private void SwitchToFlamer()
		{
			bool flag = Time.time < this.lastWeaponSwitchTime + 0.2f;
			if (!flag)
			{
				bool flag2 = this.guardActor.weapon.weaponName == WeaponName.SPECIAL_MECH_MISSILE;
				if (flag2)
				{
					this.guardActor.SwitchToWeapon(WeaponManager.GetWeaponHUDIndex(WeaponName.SPECIAL_MECH_FLAMER));
					this.shootTime = 0;
					this.lastWeaponSwitchTime = Time.time;
				}
			}
		}

		private void OnGround()
		{
			// Landing is passed on to the HeavyWalker component.
			this.heavyWalker.OnLand();
		}

		public override void UpdateAim()
		{
			bool flag = this.lastTarget != null;
			if (flag)
			{
				// Absolute aim at the target's centre, or 16 units ahead in the facing direction
				// when there is no target.
				this.feed.aim = this.lastTarget.CenterPosition;
			}
			else
			{
				this.feed.aim = (Vector2)this.guardActor.CenterPosition + 16f * Vector2.right * (float)this.guardActor.Direction;
			}
		}

		private enum AIState
		{
			FOLLOWING,
			WAYPOINTS,
			ATTACK
		}
	}
}
