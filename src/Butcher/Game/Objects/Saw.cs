/*
 * A spinning saw hazard that hurts actors overlapping its trigger, pushes loose physics bodies
 * along its spin, paints blood onto its own sprite and can wander along level waypoints.
 * OnTriggerStay sends each overlapping collider through HurtCollider while canHurt is set. Update
 * spins the sprite, and only when an engine animator is assigned does it move along waypoints and
 * feed the animator from the frame's displacement. The visibility callbacks switch the component
 * on and off, so Update stops while the renderer is off-screen. The waypoint history queue exists
 * only when useWaypoints is set at Start.
 */
using System;
using System.Collections.Generic;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using SteamWrapper = SteamworksWrapper.Steam;
using UnityEngine;
using UnityShared.Sound;
using Butcher.Core;
using Butcher.Game.Effects;

namespace Butcher.Game.Objects
{
	public class Saw : PausableMonoBehaviour
	{
		public PaintableObject PaintableObject
		{
			get { return paintableObject; }
		}
		
		int speedXHash = Animator.StringToHash("SpeedX");
		int speedYHash = Animator.StringToHash("SpeedY");

		[Spawner(SawDirection.CW)]
		public SawDirection SawDirection = SawDirection.CW;
		
		[Spawner(WaypointManager.GroupType.SPECIAL_ENEMY)]
		public WaypointManager.GroupType waypointGroup;

		[Spawner(0.5f)]
		public float waypointWalkingSpeed;
		
		[Spawner(false)]
		public bool useWaypoints;

		[SerializeField]
		private FMODAudioSource cutSounds;
		[SerializeField]
		private LayerMask actorLayer;
		
		[SerializeField]
		private Animator engineAnimator;
		
		[Spawner(80)]
		[SerializeField]
		private float HurtAmount = 80f;

		[SerializeField]
		private new Rigidbody rigidbody;

		float radius;
		[SerializeField]
		private PaintableObject paintableObject;

		public Action onHurt;

		[HideInInspector]
		public PlatformerActor owner;

		[HideInInspector]
		public bool canDestroyDestroyable = true;

		[HideInInspector]
		public bool canHurt = true;

		float playerForce = 2.0f;

		Waypoint currentWaypoint;
		
		private Queue<Waypoint> waypointMemory;
		
		Vector2 oldPosition = Vector2.zero;

		void Awake()
		{
			// Half the sprite rect width, in sprite pixels; blood is painted at 90% of this
			// distance from the centre, toward the collider.
			radius = paintableObject.OriginalSprite.rect.width * 0.5f;
		}

        private void Start()
        {
            if (useWaypoints)
            {
                waypointMemory = new Queue<Waypoint>();
            }
        }

        void OnBecameVisible()
		{
			enabled = true;
		}

		void OnBecameInvisible()
		{
			enabled = false;
		}

		public void HurtCollider(Collider collider)
		{
			Vector2 center = ((Vector2)collider.transform.position - (Vector2)transform.position).normalized;
			// The unit vector toward the collider, rotated 90° counter-clockwise ((1,0) becomes
			// (0,1)), times the enum's integer value, which sets the sign and scale of the push.
			Vector2 direction = new Vector2(-center.y, center.x) * (int)SawDirection;

			// Layer test: shift binds tighter than &, so this is (1 << layer) & actorLayer.
			if ((1 << collider.gameObject.layer & actorLayer) > 0)
			{
				// The actor is looked up on the collider's attached rigidbody, not on the
				// collider's own GameObject.
				PlatformerActor actor = collider.attachedRigidbody.GetComponent<PlatformerActor>();
				if (actor != null) 
				{
					if (actor == owner) return;
					// A 0.1 s cooldown stored on the actor, so a saw overlapping it every physics
					// step doesn't hurt it every step; any saw hitting the same actor shares this
					// cooldown.
					if (Time.time < actor.lastSawHurtTime + 0.1f) return;

					if (actor.canBeMovedBySaw)
					{
						actor.platformer.velocity += direction * playerForce;
					}
					
					actor.HurtMessage(HurtAmount, transform.position, Vector2.up);
					GameManager.Instance.FlashExplosion(transform.position, 5, 0);
					
					paintableObject.PaintBlood((Vector2)transform.position + center * radius * .9f);

					cutSounds.PlayOneShot(transform.position);
                    
					actor.lastSawHurtTime = Time.time;
                    // Checked after HurtMessage, so a non-player killed by this hit can bump the
                    // stat.
                    if (!actor.IsPlayer && actor.IsDead)
                    {
                        SteamWrapper.UserStats.GrowIntStatBy("mauled_by_saw", 1);
                    }

                    if (onHurt != null)
						onHurt();
				}
			}
			// Every non-kinematic body gets the push, actors included; dividing by deltaTime
			// scales the impulse by the inverse of the step length.
			if (collider.attachedRigidbody != null && !collider.attachedRigidbody.isKinematic)
			{
				collider.attachedRigidbody.AddForce(direction * playerForce / Time.deltaTime, ForceMode.Impulse);
				// Gibs paint blood only on every 10th level frame, so a pile of them doesn't paint
				// every step.
				if (collider.sharedMaterial == PhysicsManager.Instance.materials.gib && GameManager.LevelFrames % 10 == 0)
				{
					paintableObject.PaintBlood((Vector2)transform.position + center * radius * .9f);
				}
			}
			
			if (canDestroyDestroyable && (1 << collider.gameObject.layer & GameManager.destroyableMask) > 0)
			{
				var destructionEvent = new DestructionData{ hurt = HurtAmount, force = direction, point = collider.transform.position, attacker = null };
				// DontRequireReceiver means colliders with no DestroyMessage handler are skipped
				// without an error.
				collider.SendMessage("DestroyMessage", destructionEvent, SendMessageOptions.DontRequireReceiver);
			}
		}

		void OnTriggerStay(Collider collider)
		{
			if (canHurt)
				HurtCollider(collider);
		}

		void Update()
		{
			if (canHurt)
				paintableObject.transform.rotation = Quaternion.Euler(0, 0, (int)SawDirection * Time.frameCount * 10);

			// Movement, waypoint walking included, runs only inside this block, so a saw with no
			// engine animator never travels.
			if (engineAnimator != null)
			{
				if (useWaypoints)
				{
					ProcessWaypoints();
				}

				Vector2 dirs = (Vector2)transform.position - oldPosition;
				float mag    = dirs.magnitude;
				// A zero displacement would divide by zero when normalising, so both axes are set
				// to 0 instead.
				if (mag == 0)
				{
					engineAnimator.SetFloat(speedXHash, 0);
					engineAnimator.SetFloat(speedYHash, 0);
				}
				else
				{
					engineAnimator.SetFloat(speedXHash, dirs.x / mag);
					engineAnimator.SetFloat(speedYHash, dirs.y / mag);
				}

				float speed = mag / 1.0f;
				// Animator speed equals units moved this frame, with a small floor. Moving 0.5
				// units gives speed 0.5.
				engineAnimator.speed = Mathf.Max(0.00001f, speed);

				oldPosition = transform.position;
			}
		}

		/// <summary>
		/// On the first call it picks the nearest waypoint of the group within 400 units. After
		/// that it steps toward the current waypoint by at most waypointWalkingSpeed per call. Once
		/// a step is shorter than 0.1, it asks the waypoint for a connected one and passes the
		/// recent history.
		/// </summary>
		private void ProcessWaypoints()
		{
			if (currentWaypoint == null)
			{
				currentWaypoint = WaypointManager.Current.GetNearestWaypointInAreaNoCollision(waypointGroup, transform.position, 400f);
				waypointMemory.Enqueue(currentWaypoint);
			}
			else
			{
				var dir = Vector3.ClampMagnitude((Vector2)currentWaypoint.transform.position - (Vector2)transform.position, waypointWalkingSpeed);
				transform.position += dir;

				if (dir.magnitude < 0.1f)
				{
					currentWaypoint = currentWaypoint.GetConnected(waypointMemory.ToArray());
					waypointMemory.Enqueue(currentWaypoint);
				}
			}

			// After each call the history holds at most 4 entries, dropping the oldest.
			if (waypointMemory.Count > 4)
			{
				waypointMemory.Dequeue();
			}
		}
	}
}
