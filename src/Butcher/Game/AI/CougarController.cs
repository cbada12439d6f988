/*
 * Drives an ambush enemy that stays hidden until a sensed victim comes close, then charges with a
 * scream, runs and melees it, and patrols waypoints when it has no victim. AIUtils sensing reports
 * a new victim through OnSenseNewVictim and a lost one through LoseVictim. The victim's "kill"
 * event hands the attack on to its corpse. Update fills the shared input feed each frame, and
 * UpdateAim then turns the chosen movement flags into facing and a relative aim. Entering liquid
 * drops the victim and stops sensing, and random panic movement runs until the last liquid is
 * left.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using System;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;

namespace Butcher.Game.AI
{
	public class CougarController : MovementController
	{
		private PlatformerActor actor;
		private PlatformerActor currentVictim;
		private AIUtils aiUtils;
		[SerializeField]
		private FMODAudioSource attackScreams;
		[SerializeField]
		private Fear fear;
		[Spawner(64)]
		public float maxHorizontalOffset = 64f;
		[Spawner(8)]
		public float maxVerticalOffset = 8f;
		[SerializeField]
		private Animator animator;
		private WaypointFollower follower;
		private int levelLayerMask;
		/// <summary>
		/// Consecutive frames without line of sight to the victim; reaching maxLosingVictim (120)
		/// drops the victim.
		/// </summary>
		private int losingVictimCounter;
		private int maxLosingVictim = 120;
		/// <summary>
		/// Number of liquid volumes currently overlapped; any value above zero means the cougar is
		/// panicking.
		/// </summary>
		private int waterPanic;
		private float panicRandom;
		/// <summary>
		/// Frames spent within melee range since the current target was set; reset only when a new
		/// target is taken.
		/// </summary>
		private int meleeTimer;
		/// <summary>
		/// Frames left after a player stagger during which Update skips chase and patrol logic, so
		/// the movement flags keep last frame's values.
		/// </summary>
		private int runaway;
		private bool screamPlayed;
		private bool isBeingDestroyed;

		private void Awake()
		{
			this.levelLayerMask = LayerMask.GetMask(new string[]
			{
				"LevelObstacle"
			});
			this.actor = base.GetComponent<PlatformerActor>();
			this.follower = base.GetComponent<WaypointFollower>();
			this.fear = base.GetComponent<Fear>();
			this.feed.isAbsoluteAim = true;
			this.feed.interact = false;
			// Starts hidden: Update only walks toward a victim within 80 units until hiding ends,
			// which happens once the victim is within 48.
			this.actor.isHiding = true;
			bool flag = this.aiUtils == null;
			if (flag)
			{
				this.aiUtils = base.GetComponent<AIUtils>();
			}
		}

		private void OnEnable()
		{
			// Sensing only starts here when no victim is held; the 0.1 argument is passed to
			// SenseVictim the same way at every call site.
			bool flag = this.currentVictim == null;
			if (flag)
			{
				this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.LoseVictim), 0.1f);
			}
		}

		private void OnSenseNewVictim(PlatformerActor newVictim)
		{
			this.AttackThisCunt(newVictim);
		}

		private void OnDestroy()
		{
			// Set before LoseVictim so that it stops sensing instead of re-arming it.
			this.isBeingDestroyed = true;
			this.LoseVictim();
		}

		/// <summary>
		/// Drops the victim everywhere (own reference, kill listener, AIUtils copy), resets the
		/// scream and running, then re-arms sensing unless the object is being destroyed.
		/// </summary>
		private void LoseVictim()
		{
			this.UnsubscribeVictim();
			this.aiUtils.currentVictim = null;
			this.screamPlayed = false;
			this.feed.run = false;
			bool flag = !this.isBeingDestroyed;
			if (flag)
			{
				this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.LoseVictim), 0.1f);
			}
			else
			{
				this.aiUtils.StopSensingVictim();
			}
		}

		private void UnsubscribeVictim()
		{
			bool flag = this.currentVictim != null;
			if (flag)
			{
				this.currentVictim.eventObject.Off("kill", new EventCallback(this.OnVictimKill));
				this.currentVictim = null;
			}
		}

		/// <summary>
		/// Runs when the victim dies: if it left a spawnedCorpse, the cougar retargets the corpse
		/// and keeps attacking it.
		/// </summary>
		private void OnVictimKill(EventObject sender, object data)
		{
			PlatformerActor platformerActor = null;
			this.feed.run = false;
			bool flag = this.currentVictim != null;
			if (flag)
			{
				platformerActor = this.currentVictim.spawnedCorpse;
			}
			bool flag2 = platformerActor != null;
			if (flag2)
			{
				this.AttackThisCunt(platformerActor);
			}
			else
			{
				// Only the reference is cleared here; unlike LoseVictim, sensing is not re-armed.
				this.currentVictim = null;
			}
		}

		private void AttackThisCunt(PlatformerActor actor)
		{
			// The old victim's kill listener is removed first so that its death cannot retarget
			// the cougar later.
			this.UnsubscribeVictim();
			this.currentVictim = actor;
			this.meleeTimer = 0;
			this.currentVictim.eventObject.Once("kill", new EventCallback(this.OnVictimKill));
		}

		private void OnLiquidEnter(Buoyancy buoyancy)
		{
			// Only the first overlapping liquid drops the victim and picks a new panic phase;
			// nested entries only count.
			bool flag = this.waterPanic == 0;
			if (flag)
			{
				this.LoseVictim();
				this.aiUtils.StopSensingVictim();
				this.panicRandom = UnityEngine.Random.value;
			}
			this.waterPanic++;
		}

		private void OnLiquidExit(Buoyancy buoyancy)
		{
			this.waterPanic--;
			// Sensing resumes only when the last liquid is left and the component is enabled.
			bool flag = this.waterPanic == 0 && base.enabled;
			if (flag)
			{
				this.aiUtils.SenseVictim(new Action<PlatformerActor>(this.OnSenseNewVictim), new Action(this.LoseVictim), 0.1f);
			}
		}

		private void OnStagger()
		{
			// Only a stagger caused by the player confuses the cougar, for 20 frames of runaway.
			bool flag = this.actor != null && this.actor.attacker != null && this.actor.attacker.IsPlayer;
			if (flag)
			{
				this.aiUtils.Icons.SetConfusion();
				this.runaway = 20;
			}
		}

		public override void Update()
		{
			this.feed.shoot = false;
			this.feed.melee = false;
			this.feed.jump = false;
			this.feed.jumpOff = false;
			// Stays infinite when there is no victim, so none of the distance thresholds below can
			// match.
			float num = float.PositiveInfinity;
			bool flag = this.fear != null && this.fear.isFear;
			if (flag)
			{
				this.fear.ChangeFeed(ref this.feed);
			}
			else
			{
				bool flag2 = this.runaway > 0;
				if (flag2)
				{
					this.runaway--;
				}
				else
				{
					bool flag3 = this.currentVictim != null;
					if (flag3)
					{
						num = (this.currentVictim.SightPosition - this.actor.SightPosition).magnitude;
						bool flag4 = num < 80f || !this.actor.isHiding;
						if (flag4)
						{
							this.aiUtils.WalkToTarget(this.feed, this.currentVictim.SightPosition, 0f);
							this.aiUtils.JumpToTarget(this.feed, this.currentVictim.SightPosition);
						}
						// Within 48 units the first frame screams, jumps and shows the attack
						// icon; screamPlayed resets beyond 48, so every new approach screams
						// again.
						bool flag5 = num < 48f;
						if (flag5)
						{
							bool flag6 = !this.screamPlayed;
							if (flag6)
							{
								this.attackScreams.Play();
								this.screamPlayed = true;
								this.feed.jump = true;
								this.aiUtils.Icons.SetAttack();
							}
							this.actor.isHiding = false;
							this.feed.run = true;
						}
						else
						{
							this.screamPlayed = false;
						}
						bool flag7 = num < 16f;
						if (flag7)
						{
							// Shrinks horizontal speed by 5% each frame; after 14 frames it is
							// about 0.49 of the start.
							this.actor.platformer.velocity.x *= 0.95f;
						}
						bool flag8 = num < 12f;
						if (flag8)
						{
							// Post-increment: the values 0, 1 and 2 fail, so melee starts on the
							// fourth frame in range.
							bool flag9 = this.meleeTimer++ > 2;
							if (flag9)
							{
								this.feed.melee = true;
							}
							else
							{
								this.feed.melee = false;
							}
						}
						bool flag10 = Utils.IsVisible(this.currentVictim.SightPosition, this.actor.SightPosition, this.levelLayerMask);
						if (flag10)
						{
							this.losingVictimCounter = 0;
						}
						else
						{
							this.losingVictimCounter++;
							// Fires after exactly 120 frames in a row with the line of sight
							// blocked by LevelObstacle geometry.
							bool flag11 = this.losingVictimCounter == this.maxLosingVictim;
							if (flag11)
							{
								this.LoseVictim();
							}
						}
					}
					else
					{
						this.follower.UseWaypoints();
						bool flag12 = this.follower.CurrentWaypoint != null;
						if (flag12)
						{
							this.aiUtils.JumpToTarget(this.feed, this.follower.CurrentWaypoint.Position);
							this.aiUtils.WalkToTarget(this.feed, this.follower.CurrentWaypoint.Position, 0f);
						}
						else
						{
							this.feed.moveLeft = false;
							this.feed.moveRight = false;
						}
						bool flag13 = this.waterPanic > 0;
						if (flag13)
						{
							// PingPong over a 2-second cycle; panicRandom shifts the phase per
							// cougar, num2 > 0.5 picks left half the time, and num3 > 0.7 jumps
							// about 30% of the time.
							float num2 = Mathf.PingPong(Time.time + this.panicRandom * 10f, 1f);
							float num3 = Mathf.PingPong(Time.time + this.panicRandom * 14f, 1f);
							bool flag14 = num2 > 0.5f;
							if (flag14)
							{
								this.feed.moveLeft = true;
								this.feed.moveRight = false;
							}
							else
							{
								this.feed.moveLeft = false;
								this.feed.moveRight = true;
							}
							bool flag15 = num3 > 0.7f;
							if (flag15)
							{
								this.feed.jump = true;
							}
							this.feed.run = true;
						}
					}
				}
			}
		}

		public override void UpdateAim()
		{
			// Aim is relative from here on: a vector along the x axis scaled by the Direction
			// value.
			this.feed.isAbsoluteAim = false;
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
			this.feed.aim = Vector2.right * (float)this.actor.Direction;
		}
	}
}
