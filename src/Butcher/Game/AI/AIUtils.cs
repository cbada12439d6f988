/*
 * Gives AI actors shared helpers for sensing and steering. SenseVictim runs a coroutine that
 * checks every 0.1 seconds for the nearest visible hostile actor. It reports a new one once
 * through onSenseNewVictim and reports a loss through onLoseVictim after a grace period, and
 * currentVictim holds the result for callers. WalkToTarget, FloatToTarget and JumpToTarget only
 * write flags into a MovementController.Feed; the first two share a counter that alternates moving
 * and standing phases. Each instance creates its own AIIcons child from a prefab loaded once.
 */
using System;
using System.Collections;
using UnityEngine;
using Butcher.Game.Actors;
using Butcher;
using Butcher.Game.Components;

namespace Butcher.Game.AI
{
	public class AIUtils : MonoBehaviour
	{
		/// <summary>
		/// Static, so the Resources load in Awake happens only once for all AI instances.
		/// </summary>
		static AIIcons iconsPrefab;

		const float sensingRange = 240;

		[SerializeField]
		bool canAttackCorpses;

		LayerMask levelObstacle = GameManager.levelObstacleMask;

		[SerializeField]
		int walkingTime = 4 * 60;
		[SerializeField]
		int walkingTimeRandom = 320;
		[SerializeField]
		int standTime = 10;
		[SerializeField]
		int standTimeRandom = 15;

		[SerializeField]
		bool turboJumping = true;

		[SerializeField]
		float limitX = 160;
		[SerializeField]
		float limitY = 80;

		[SerializeField]
		int positionOffset = 11;

		[HideInInspector]
		public PlatformerActor currentVictim;

		[SerializeField]
		bool enhancedDetection;

		[SerializeField]
		bool setAttackIconAutomatically = true;
		[SerializeField]
		bool setStaggerIconAutomatically = true;

		float losingVictimTime = 1f;

		float directionChangeLockTime = float.NegativeInfinity;

		public static WaitForSeconds sensingInterval = new WaitForSeconds(0.1f);

		Fear fear;
		PlatformerActor ownActor;

		int walkingProcess;
		int walkingLimit;

		WaitForSeconds waitForVictimLost;

		Coroutine sensingVictim;
		Coroutine losingVictim;

		AIIcons icons;
		public AIIcons Icons
		{
			get { return icons; }
		}

		public bool canDelayLosing = true;

		void Awake()
		{
			if (iconsPrefab == null)
			{
				iconsPrefab = Resources.Load<AIIcons>("Prefabs/AIIcons");
			}

			fear = GetComponent<Fear>();
			ownActor = GetComponent<PlatformerActor>();
			// Random.Range with ints excludes its upper bound, so with the defaults the moving
			// phase lasts 240 to 319 calls and the standing limit is 10 to 14.
			walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
			walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			waitForVictimLost = new WaitForSeconds(losingVictimTime);

			CreateIcons();
		}

		void CreateIcons()
		{
			// localPosition is set before parenting, and SetParent with false keeps local values,
			// so the icon sits positionOffset units above the actor's origin.
			icons = Instantiate(iconsPrefab);
			icons.transform.localPosition = new Vector3(0, positionOffset);
			icons.transform.SetParent(transform, false);
		}

		public void SenseVictim(Action<PlatformerActor> onSenseNewVictim, Action onLoseVictim, float initDelay)
		{
			StopSensingVictim();
			sensingVictim = StartCoroutine(SenseVictimCoroutine(onSenseNewVictim, onLoseVictim, initDelay));
		}

		public void StopSensingVictim()
		{
			if (sensingVictim != null)
			{
				StopCoroutine(sensingVictim);
			}
			sensingVictim = null;
		}

		IEnumerator SenseVictimCoroutine(Action<PlatformerActor> onSenseNewVictim, Action onLoseVictim, float initDelay)
		{
			yield return new WaitForSeconds(initDelay);

			while (true)
			{
				// While the actor is disabled, the loop polls every frame instead of waiting the
				// sensing interval.
				if (!ownActor.enabled)
				{
					yield return null;
					continue;
				}

				// If no hostile collider overlaps the sphere, the selection and victim bookkeeping
				// below are skipped for this tick, so neither a new victim nor the loss delay is
				// handled.
				if (Physics.CheckSphere(ownActor.SightPosition, sensingRange, ownActor.hostileLayer))
				{
					Collider[] cs = Physics.OverlapSphere(ownActor.SightPosition, sensingRange, ownActor.hostileLayer);

					Vector3 sightPos = ownActor.SightPosition3;

					if (cs.Length > 0)
					{
						RaycastHit hit;
						float closestDistance = Mathf.Infinity;
						PlatformerActor realVictim = null;

						for (int i = 0; i < cs.Length; i++)
						{
							Collider c = cs[i];

							Vector3 pos = c.bounds.center;

							if (Mathf.Abs(sightPos.x - pos.x) > limitX || Mathf.Abs(sightPos.y - pos.y) > limitY)
							{
								continue;
							}

							// closestDistance only shrinks for actors that pass every check, so a
							// nearer actor that is hiding or blocked does not prevent a farther
							// visible one from being chosen.
							float sqrMag = (sightPos - pos).sqrMagnitude;

							if (sqrMag < closestDistance)
							{
								PlatformerActor victim = c.attachedRigidbody.GetComponent<PlatformerActor>();
								if (victim != null && victim != ownActor && !victim.isHiding)
								{
									if (victim.IsCorpse && !canAttackCorpses)
									{
										continue;
									}

									// Hostility is matched as bit flags against the relation mask:
									// Hostility 2 with relation 6 passes (2 & 6 = 2), but with
									// relation 5 it fails.
									if (((int)victim.Hostility & ownActor.hostilityRelation) > 0)
									{
										float realDist = (victim.SightPosition3 - sightPos).magnitude;

										// Check for obstacles between this AI and its target.
										if (IsVictimVisible(sightPos, out hit, victim, realDist))
										{
											closestDistance = sqrMag;
											realVictim = victim;
										}
									}
								}
							}
						}

						// A new target, or the remembered one seen again, cancels any pending loss.
						// No target starts the loss delay once, and it stays in effect until the
						// delay ends.
						if (currentVictim != realVictim)
						{
							if (realVictim != null)
							{
								if (losingVictim != null)
								{
									StopCoroutine(losingVictim);
									losingVictim = null;
								}

								if (setAttackIconAutomatically)
								{
									icons.SetAttack();
								}
								currentVictim = realVictim;
								onSenseNewVictim(realVictim);
							}
							else if (losingVictim == null)
							{
								losingVictim = StartCoroutine(LosingVictim(onLoseVictim));
							}
						}
						else if (realVictim != null && losingVictim != null)
						{
							StopCoroutine(losingVictim);
							losingVictim = null;
						}
					}
				}

				yield return sensingInterval;
			}
		}

		/// <summary>
		/// hit carries only the result of the last raycast made, and the caller does not read it.
		/// </summary>
		bool IsVictimVisible(Vector3 sightPos, out RaycastHit hit, PlatformerActor pa, float realDist)
		{
			if (enhancedDetection)
			{
				// More precise check than a raycast.
				Vector2 origin = sightPos;
				// Casts three parallel rays, one through the centre and one 4 units to each side.
				// The victim counts as visible if any of them reaches realDist without hitting a
				// level obstacle, so an obstacle must block all three rays to hide it.
				Vector2 direction = (pa.SightPosition3 - sightPos).normalized;
				Vector2 lateral = new Vector2(-direction.y, direction.x);
				if (!Physics.Raycast(new Ray(origin, direction), out hit, realDist, levelObstacle) ||
					!Physics.Raycast(new Ray(origin + lateral * 4, direction), out hit, realDist, levelObstacle) ||
					!Physics.Raycast(new Ray(origin - lateral * 4, direction), out hit, realDist, levelObstacle))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Less precise check.
				return !Physics.Raycast(new Ray(sightPos, pa.SightPosition3 - sightPos), out hit, realDist, levelObstacle);
			}
		}

		/// <summary>
		/// The sensing loop stops this coroutine whenever it sees a victim again, so onLoseVictim
		/// fires only if no processed tick finds a visible victim during the wait. With
		/// canDelayLosing false, the loss is reported at once.
		/// </summary>
		IEnumerator LosingVictim(Action onLoseVictim)
		{
			if (canDelayLosing)
			{
				yield return waitForVictimLost;
			}
			currentVictim = null;
			onLoseVictim();
			losingVictim = null;
		}

		public void WalkToTarget(Components.MovementController.Feed feed, Vector2 targetPosition, float minDistance)
		{
			// While swimming, no flags are written and the walk/stand counter stays frozen.
			if (ownActor.platformer.isSwimming > 0)
			{
				return;
			}

			// The counter drops by one per call, and steering applies only while it is positive.
			// For example, walkingProcess 300 and walkingLimit 12 give 300 moving calls, then 13
			// calls that leave the flags as they were, then a new random pair.
			if (walkingProcess > 0)
			{
				float horDist = transform.position.x - targetPosition.x;
				// There is a dead zone of minDistance + 1 on each side. With minDistance 16, a
				// target 20 units to the left sets moveLeft, while one 10 units away changes
				// nothing.
				if (horDist > minDistance + 1)
				{
					feed.moveLeft = (fear == null ? true : !fear.isOnDangerousEdge); // Ensures AI won't run through the edge.
					feed.moveRight = false;
				}
				else if (horDist < -minDistance - 1)
				{
					feed.moveLeft = false;
					feed.moveRight = (fear == null ? true : !fear.isOnDangerousEdge); // Ensures AI won't run through the edge.
				}
			}

			walkingProcess -= 1;
			if (walkingProcess < -walkingLimit)
			{
				walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
				walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			}
		}

		public void FloatToTarget(Components.MovementController.Feed feed, Vector2 targetPosition, float minDistance)
		{
			if (ownActor.platformer.isSwimming > 0)
			{
				return;
			}

			if (walkingProcess > 0)
			{
				// Despite its name, this is the true distance, compared directly with minDistance.
				float sqrMag = (((Vector2)transform.position) - targetPosition).magnitude;
				float horDist = transform.position.x - targetPosition.x;
				float verDist = transform.position.y - targetPosition.y;

				// When too far, the actor moves toward the target on each axis whose offset
				// exceeds half of minDistance, with jump going up and jumpOff going down. When too
				// close, it moves away on each axis. In between, the flags stay untouched. For
				// example, minDistance 32 and offset (40, 5) give a distance of about 40.3, so
				// moveLeft is set and the vertical flags are left alone.
				if (sqrMag > minDistance + 1)
				{
					float diff = minDistance / 2f;
					if (horDist > diff)
					{
						feed.moveLeft = true;
						feed.moveRight = false;
					}
					else if (horDist < -diff)
					{
						feed.moveLeft = false;
						feed.moveRight = true;
					}

					if (verDist > diff)
					{
						feed.jumpOff = true;
						feed.jump = false;
					}
					else if (verDist < -diff)
					{
						feed.jumpOff = false;
						feed.jump = true;
					}
				}
				else if (sqrMag < minDistance - 1)
				{
					if (horDist > 0)
					{
						feed.moveLeft = false;
						feed.moveRight = true;
					}
					else if (horDist < 0)
					{
						feed.moveLeft = true;
						feed.moveRight = false;
					}

					if (verDist > 0)
					{
						feed.jumpOff = false;
						feed.jump = true;
					}
					else if (verDist < 0)
					{
						feed.jumpOff = true;
						feed.jump = false;
					}
				}
			}

			walkingProcess -= 1;
			if (walkingProcess < -walkingLimit)
			{
				walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
				walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			}
		}

		public void JumpToTarget(Components.MovementController.Feed feed, Vector2 targetPosition)
		{
			if (ownActor.platformer.isSwimming > 0)
			{
				return;
			}

			float horDist = Mathf.Abs(transform.position.x - targetPosition.x);
			float verDist = transform.position.y - targetPosition.y;
			// Acts only when within 8 units horizontally and more than 8 units above or below the
			// target.
			if (horDist < 8)
			{
				if (verDist > 8)
				{
					// With turboJumping, jumpOff is held on 7 of every 8 level frames and jump on
					// every other frame, so these inputs toggle instead of staying held.
					feed.jumpOff = turboJumping ? ((GameManager.LevelFrames % 8) != 0) : true;
				}
				else if (verDist < -8)
				{
					feed.jump = turboJumping ? ((GameManager.LevelFrames % 2) == 0) : true;
				}
			}
		}

		public void UpdateDirection(CharacterDirection newDirection)
		{
			// Starts at negative infinity so the first call always applies. Every applied call,
			// even one with the same direction, locks changes for 0.25 seconds.
			if (Time.time >= directionChangeLockTime)
			{
				ownActor.Direction = newDirection;
				directionChangeLockTime = Time.time + 0.25f; // Change direction once per 0.25 seconds only. This prevents sprite flickering.
			}
		}

		void OnStagger()
		{
			if (icons != null && setStaggerIconAutomatically)
			{
				// Shows the confusion icon for 2 seconds, replacing any attack icon that is
				// showing.
				icons.SetConfusion();
			}
		}
	}
}
