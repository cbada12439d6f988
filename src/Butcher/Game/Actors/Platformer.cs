using Butcher.Game.Level;
using Butcher.Game.Objects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Actors
{
	/// <summary>
	/// Kinematic platformer body of an actor. Velocity is in units per fixed step. The body is a box
	/// (size, centred at position + center) moved one axis at a time against the level's solid
	/// colliders and, from above only, its one-way floors. Liquids (Buoyancy triggers) make it swim.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class Platformer : MonoBehaviour
	{
		[SerializeField]
		private Vector2 size = new Vector2(8f, 16f);

		[SerializeField]
		private Vector2 center = new Vector2(0f, 8f);

		[SerializeField]
		private float gravity = 0.035f;

		[SerializeField]
		private float maxFallSpeed = 4f;

		[SerializeField]
		private float jumpSpeed = 0.9f;

		/// <summary>
		/// While the jump is held and the body rises, gravity is scaled by jumpHoldGravity for at most
		/// jumpHoldFrames steps.
		/// </summary>
		[SerializeField]
		private int jumpHoldFrames = 18;

		[SerializeField]
		private float jumpHoldGravity = 0.4f;

		/// <summary>
		/// Horizontal speed per unit of the amount given to Move.
		/// </summary>
		[SerializeField]
		private float speedPerMoveAmount = 0.1f;

		[SerializeField]
		private float runMultiplier = 1.6f;

		[SerializeField]
		private float groundAcceleration = 0.2f;

		[SerializeField]
		private float airAcceleration = 0.06f;

		[SerializeField]
		private float groundFriction = 0.2f;

		[SerializeField]
		private float airFriction = 0.01f;

		[SerializeField]
		private float waterGravity = 0.4f;

		[SerializeField]
		private float waterDrag = 0.9f;

		[SerializeField]
		private float swimAcceleration = 0.12f;

		/// <summary>
		/// Plays the level material's step, landing and ceiling sounds.
		/// </summary>
		[SerializeField]
		private FMODAudioSource materialSounds;

		[NonSerialized]
		public Vector2 velocity;

		/// <summary>
		/// 1 while standing on ground, 0 in the air.
		/// </summary>
		[NonSerialized]
		public int isGrounded;

		/// <summary>
		/// Number of liquids the body's centre is in.
		/// </summary>
		[NonSerialized]
		public int isSwimming;

		/// <summary>
		/// The vertical velocity of the landing in the last step, 0 when the body did not land.
		/// </summary>
		[NonSerialized]
		public float fallVelocity;

		public event Action onDeactivate;

		public event Action onInsideWall;

		private const float skin = 0.01f;
		private const float groundProbe = 0.05f;
		private const float maxPushOut = 4f;
		private const int insideWallFrames = 3;

		private new Rigidbody rigidbody;
		private Vector2 pos;
		private Vector3 writtenPosition;
		private float moveAmount;
		private bool running;
		private bool jumpHold;
		private bool jumpRequested;
		private int jumpHoldLeft;
		private bool jumpOffHold;
		private bool jumpOffRequested;
		private bool turningOff;
		private int insideWallCounter;
		private IVelocityPlatform platform;
		private Vector2 platformVelocity;
		private readonly List<Buoyancy> liquids = new List<Buoyancy>();
		private readonly List<Rect> solids = new List<Rect>();
		private readonly List<Rect> oneWays = new List<Rect>();
		private readonly List<Collider> solidColliders = new List<Collider>();
		private readonly List<Collider> oneWayColliders = new List<Collider>();

		public Vector2 position
		{
			get { return pos; }
			set
			{
				pos = value;
				WriteTransform();
			}
		}

		public bool IsJumpHold
		{
			get { return jumpHold; }
		}

		public bool IsSubmergedInLiquid
		{
			get
			{
				Vector2 head = new Vector2(pos.x + center.x, pos.y + center.y + size.y * 0.5f);
				for (int i = 0; i < liquids.Count; i++)
				{
					if (liquids[i] != null && liquids[i].IsSubmerged(head))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Velocity of the moving platform the body stands on, zero when there is none.
		/// </summary>
		public Vector2 PlatformVelocity
		{
			get { return platformVelocity; }
		}

		private void Awake()
		{
			rigidbody = GetComponent<Rigidbody>();
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
			pos = transform.position;
			writtenPosition = transform.position;
		}

		public void TurnOn()
		{
			turningOff = false;
			enabled = true;
		}

		/// <summary>
		/// The body keeps moving until it rests on ground or in a liquid, then disables itself and
		/// raises onDeactivate.
		/// </summary>
		public void TurnOff()
		{
			turningOff = true;
		}

		public void SetColliderLayer(int layer)
		{
			// May run before Awake (from the actor's Awake).
			Rigidbody body = GetComponent<Rigidbody>();
			Collider[] colliders = GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i].attachedRigidbody == body)
				{
					colliders[i].gameObject.layer = layer;
				}
			}
		}

		public void ResetPhysics()
		{
			pos = transform.position;
			writtenPosition = transform.position;
			velocity = Vector2.zero;
			fallVelocity = 0f;
			isGrounded = 0;
			moveAmount = 0f;
			jumpRequested = false;
			jumpHoldLeft = 0;
			jumpOffRequested = false;
			insideWallCounter = 0;
			platform = null;
			platformVelocity = Vector2.zero;
		}

		public void ResetSwimming()
		{
			liquids.Clear();
			isSwimming = 0;
		}

		public void Kick(Vector2 amount)
		{
			velocity += amount;
		}

		public void SetRunning(bool value)
		{
			running = value;
		}

		/// <summary>
		/// Walks with a horizontal speed of amount * speedPerMoveAmount (negative is left) until
		/// StopMoving.
		/// </summary>
		public void Move(float amount)
		{
			moveAmount = amount;
		}

		public void StopMoving()
		{
			moveAmount = 0f;
		}

		/// <summary>
		/// Called every update while jump is held: a fresh press jumps from the ground; in a liquid
		/// holding it swims up.
		/// </summary>
		public void Jump()
		{
			if (!jumpHold)
			{
				jumpHold = true;
				jumpRequested = true;
			}
		}

		public void JumpRelease()
		{
			jumpHold = false;
			jumpHoldLeft = 0;
		}

		/// <summary>
		/// A fresh press drops through the one-way floor under the body; in a liquid holding it
		/// swims down.
		/// </summary>
		public void JumpOff()
		{
			if (!jumpOffHold)
			{
				jumpOffHold = true;
				jumpOffRequested = true;
			}
		}

		public void JumpOffRelease()
		{
			jumpOffHold = false;
		}

		/// <summary>
		/// Animation event of a finished walk step: plays the step sound of the ground material.
		/// </summary>
		public void Step()
		{
			if (isGrounded > 0)
			{
				PlayMaterialSound(0);
			}
		}

		private void FixedUpdate()
		{
			if (transform.position != writtenPosition)
			{
				// Something else moved the transform (spawn, checkpoint, teleport): follow it.
				pos = transform.position;
			}

			fallVelocity = 0f;
			bool wasGrounded = isGrounded > 0;

			if (platform != null && (platform as UnityEngine.Object) != null)
			{
				platform.ApplyPlatformMovement(ref pos);
				platformVelocity = Vector2.zero;
				platform.GetPlatformExactSpeed(ref platformVelocity);
			}
			else
			{
				platformVelocity = Vector2.zero;
			}

			UpdateLiquids();
			CollectObstacles();

			if (jumpRequested)
			{
				jumpRequested = false;
				if ((isGrounded > 0 && isSwimming == 0) || (isSwimming > 0 && !IsSubmergedInLiquid))
				{
					velocity.y = jumpSpeed;
					jumpHoldLeft = jumpHoldFrames;
					isGrounded = 0;
				}
			}

			if (jumpOffRequested)
			{
				jumpOffRequested = false;
				if (isGrounded > 0 && isSwimming == 0)
				{
					DropThrough();
				}
			}

			ApplyForces(wasGrounded);

			float landingVelocity = velocity.y;
			bool hitFloor;
			bool hitCeiling;
			MoveHorizontally(velocity.x);
			MoveVertically(velocity.y, out hitFloor, out hitCeiling);

			if (hitCeiling)
			{
				velocity.y = 0f;
				jumpHoldLeft = 0;
				PlayMaterialSound(2);
			}

			UpdateGround();

			if (isGrounded > 0 && velocity.y < 0f)
			{
				velocity.y = 0f;
			}

			if (isGrounded > 0 && !wasGrounded)
			{
				if (isSwimming == 0)
				{
					fallVelocity = Mathf.Min(0f, landingVelocity);
				}
				jumpHoldLeft = 0;
				PlayMaterialSound(1);
				SendMessage("OnGround", SendMessageOptions.DontRequireReceiver);
			}

			WriteTransform();
			TestInsideWall();

			if (turningOff && (isGrounded > 0 || isSwimming > 0))
			{
				turningOff = false;
				enabled = false;
				if (onDeactivate != null)
				{
					onDeactivate();
				}
			}
		}

		private void ApplyForces(bool wasGrounded)
		{
			float target = moveAmount * speedPerMoveAmount * (running ? runMultiplier : 1f);
			bool grounded = isGrounded > 0;

			if (moveAmount != 0f)
			{
				velocity.x = Mathf.MoveTowards(velocity.x, target, grounded ? groundAcceleration : airAcceleration);
			}
			else
			{
				velocity.x = Mathf.MoveTowards(velocity.x, 0f, grounded ? groundFriction : airFriction);
			}

			if (isSwimming > 0)
			{
				Vector2 bodyCenter = pos + center;
				float lift = 0f;
				for (int i = 0; i < liquids.Count; i++)
				{
					lift = Mathf.Max(lift, liquids[i].GetBuoyancyForce(bodyCenter));
				}

				velocity.y += lift - gravity * waterGravity;

				if (jumpHold)
				{
					velocity.y += swimAcceleration;
				}

				if (jumpOffHold)
				{
					velocity.y -= swimAcceleration;
				}

				velocity *= waterDrag;
			}
			else if (!grounded || velocity.y > 0f)
			{
				float g = gravity;
				if (jumpHold && jumpHoldLeft > 0 && velocity.y > 0f)
				{
					g *= jumpHoldGravity;
					jumpHoldLeft--;
				}

				velocity.y = Mathf.Max(velocity.y - g, -maxFallSpeed);
			}
		}

		private void DropThrough()
		{
			Rect body = Body(pos);
			bool onOneWay = false;
			for (int i = 0; i < oneWays.Count; i++)
			{
				if (OverlapsX(body, oneWays[i]) && Mathf.Abs(oneWays[i].yMax - body.yMin) <= groundProbe)
				{
					onOneWay = true;
				}
			}

			if (!onOneWay)
			{
				return;
			}

			// One unit down puts the feet under the floor's top, so it no longer holds the body.
			Rect lowered = Body(pos + Vector2.down);
			for (int i = 0; i < solids.Count; i++)
			{
				if (Overlaps(lowered, solids[i]))
				{
					return;
				}
			}

			pos.y -= 1f;
			isGrounded = 0;
			platform = null;
		}

		private void MoveHorizontally(float dx)
		{
			if (dx == 0f)
			{
				return;
			}

			Rect body = Body(pos);
			float allowed = dx;
			for (int i = 0; i < solids.Count; i++)
			{
				Rect s = solids[i];
				if (body.yMin + skin >= s.yMax || body.yMax - skin <= s.yMin)
				{
					continue;
				}

				if (dx > 0f && s.xMin >= body.xMax - skin)
				{
					allowed = Mathf.Min(allowed, s.xMin - body.xMax);
				}
				else if (dx < 0f && s.xMax <= body.xMin + skin)
				{
					allowed = Mathf.Max(allowed, s.xMax - body.xMin);
				}
			}

			pos.x += allowed;
			if (allowed != dx)
			{
				velocity.x = 0f;
			}
		}

		private void MoveVertically(float dy, out bool hitFloor, out bool hitCeiling)
		{
			hitFloor = false;
			hitCeiling = false;
			if (dy == 0f)
			{
				return;
			}

			Rect body = Body(pos);
			float allowed = dy;
			for (int i = 0; i < solids.Count; i++)
			{
				Rect s = solids[i];
				if (!OverlapsX(body, s))
				{
					continue;
				}

				if (dy < 0f && s.yMax <= body.yMin + skin)
				{
					allowed = Mathf.Max(allowed, s.yMax - body.yMin);
				}
				else if (dy > 0f && s.yMin >= body.yMax - skin)
				{
					allowed = Mathf.Min(allowed, s.yMin - body.yMax);
				}
			}

			if (dy < 0f)
			{
				for (int i = 0; i < oneWays.Count; i++)
				{
					Rect s = oneWays[i];
					if (OverlapsX(body, s) && s.yMax <= body.yMin + skin)
					{
						allowed = Mathf.Max(allowed, s.yMax - body.yMin);
					}
				}
			}

			pos.y += allowed;
			if (allowed != dy)
			{
				hitFloor = dy < 0f;
				hitCeiling = dy > 0f;
			}
		}

		private void UpdateGround()
		{
			isGrounded = 0;
			platform = null;

			if (velocity.y > 0f)
			{
				return;
			}

			Rect body = Body(pos);
			for (int i = 0; i < solids.Count + oneWays.Count; i++)
			{
				Rect s = i < solids.Count ? solids[i] : oneWays[i - solids.Count];
				if (OverlapsX(body, s) && Mathf.Abs(s.yMax - body.yMin) <= groundProbe)
				{
					isGrounded = 1;
					Collider c = i < solids.Count ? solidColliders[i] : oneWayColliders[i - solids.Count];
					if (c != null && c.attachedRigidbody != null)
					{
						IVelocityPlatform p = c.attachedRigidbody.GetComponent<IVelocityPlatform>();
						if (p != null)
						{
							platform = p;
						}
					}
				}
			}
		}

		/// <summary>
		/// A body stuck inside solids is pushed up out of a shallow overlap; one that stays inside
		/// for several steps raises onInsideWall.
		/// </summary>
		private void TestInsideWall()
		{
			Rect body = Body(pos);
			Rect inner = Rect.MinMaxRect(body.xMin + 1f, body.yMin + 1f, body.xMax - 1f, body.yMax - 1f);
			float pushUp = 0f;
			bool inside = false;
			for (int i = 0; i < solids.Count; i++)
			{
				if (Overlaps(inner, solids[i]))
				{
					inside = true;
					pushUp = Mathf.Max(pushUp, solids[i].yMax - body.yMin);
				}
			}

			if (!inside)
			{
				insideWallCounter = 0;
				return;
			}

			if (pushUp <= maxPushOut)
			{
				Rect raised = Body(pos + Vector2.up * pushUp);
				bool free = true;
				for (int i = 0; i < solids.Count; i++)
				{
					if (Overlaps(raised, solids[i]))
					{
						free = false;
					}
				}

				if (free)
				{
					pos.y += pushUp;
					WriteTransform();
					insideWallCounter = 0;
					return;
				}
			}

			insideWallCounter++;
			if (insideWallCounter == insideWallFrames && onInsideWall != null)
			{
				onInsideWall();
			}
		}

		/// <summary>
		/// Gathers the boxes of the solid and one-way colliders around the body and the reach of
		/// this step.
		/// </summary>
		private void CollectObstacles()
		{
			solids.Clear();
			oneWays.Clear();
			solidColliders.Clear();
			oneWayColliders.Clear();

			int solidMask = GameManager.levelObstacleMask | GameManager.actorObstacleMask;
			int oneWayMask = GameManager.levelOneWayMask;
			float reach = velocity.magnitude + maxPushOut + 2f;
			float radius = new Vector2(size.x * 0.5f + reach, size.y * 0.5f + reach).magnitude;
			Vector2 c = pos + center;
			Collider[] found = Physics.OverlapSphere(new Vector3(c.x, c.y, transform.position.z), radius, solidMask | oneWayMask);

			for (int i = 0; i < found.Length; i++)
			{
				Collider col = found[i];
				if (col.isTrigger || (rigidbody != null && col.attachedRigidbody == rigidbody))
				{
					continue;
				}

				Bounds b = col.bounds;
				Rect r = Rect.MinMaxRect(b.min.x, b.min.y, b.max.x, b.max.y);
				if ((solidMask & (1 << col.gameObject.layer)) != 0)
				{
					solids.Add(r);
					solidColliders.Add(col);
				}
				else
				{
					oneWays.Add(r);
					oneWayColliders.Add(col);
				}
			}
		}

		/// <summary>
		/// Finds the liquids (Buoyancy triggers) that hold the body's centre.
		/// </summary>
		private void UpdateLiquids()
		{
			liquids.Clear();
			Vector2 c = pos + center;
			Collider[] found = Physics.OverlapSphere(new Vector3(c.x, c.y, transform.position.z), size.magnitude * 0.5f);
			for (int i = 0; i < found.Length; i++)
			{
				if (!found[i].isTrigger)
				{
					continue;
				}

				Buoyancy liquid = found[i].GetComponent<Buoyancy>();
				Bounds b = found[i].bounds;
				if (liquid != null && !liquids.Contains(liquid) &&
					c.x >= b.min.x && c.x <= b.max.x && c.y >= b.min.y && c.y <= b.max.y)
				{
					liquids.Add(liquid);
				}
			}

			isSwimming = liquids.Count;
		}

		/// <summary>
		/// 0: step, 1: landing, 2: ceiling sound of the level material at the body's edge.
		/// </summary>
		private void PlayMaterialSound(int kind)
		{
			if (materialSounds == null || LevelManager.Instance == null || LevelManager.Instance.Foreground == null)
			{
				return;
			}

			Rect body = Body(pos);
			Vector2 point = kind == 2 ? new Vector2(body.center.x, body.yMax + 1f) : new Vector2(body.center.x, body.yMin - 1f);
			LevelLayer.LayerMaterial material = LevelManager.Instance.Foreground.GetMaterial(point);
			if (material == null)
			{
				return;
			}

			FMODAsset asset = kind == 0 ? material.stepSound : kind == 1 ? material.bounceSound : material.ceilingSound;
			if (asset != null)
			{
				materialSounds.AssetPath = asset.path;
				materialSounds.PlayOneShot(new Vector3(point.x, point.y, transform.position.z));
			}
		}

		private void WriteTransform()
		{
			transform.position = new Vector3(pos.x, pos.y, transform.position.z);
			writtenPosition = transform.position;
		}

		private Rect Body(Vector2 at)
		{
			return new Rect(at.x + center.x - size.x * 0.5f, at.y + center.y - size.y * 0.5f, size.x, size.y);
		}

		private static bool OverlapsX(Rect body, Rect s)
		{
			return body.xMin + skin < s.xMax && body.xMax - skin > s.xMin;
		}

		private static bool Overlaps(Rect a, Rect b)
		{
			return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin;
		}
	}
}
