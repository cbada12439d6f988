/*
 * Spawns a school of piranha objects at stored local points inside a box-shaped trigger area and
 * drives their hunting behaviour. The points travel as an "x,y;" string through PiranhaSpawnsCode,
 * which both the level spawner and the in-game editor read and write. The container's trigger
 * callbacks keep a shared victims list, pruned each frame of entries without a live actor. Every
 * Piranha reads that list, picks the closest target it can see, steers toward it, bites after a
 * wind-up and backs off when confused or hit. The nested editor adds, deletes and drags points and
 * serialises them back.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.InGameEditor;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(BoxCollider))]
	public class Piranhas : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource biteSound        = null;
		[SerializeField]
		private FMODAudioSource attackSound      = null;
		[SerializeField]
		private FMODAudioSource splashSound      = null;
		[SerializeField]
		private Sprite fishSprite                = null;
		[SerializeField]
		private Sprite[] attackSprites           = null;
		[SerializeField]
		private Material material               = null;

		/// <summary>
		/// Offsets relative to this object; only x and y are used, and Start creates one fish per
		/// entry.
		/// </summary>
		private List<Vector3> piranhaSpawns      = new List<Vector3>();
		private Piranha[] piranhas;
		private BoxCollider boxCollider;

		/// <summary>
		/// The default creates two fish, at local (0,0) and (16,0).
		/// </summary>
		[Spawner("0,0;16,0")]
		[SpawnerCustomEditor(typeof(PointsCustomEditor))]
		public string PiranhaSpawnsCode {
			get {
				return PointsToString(piranhaSpawns);
			}
			set {
				piranhaSpawns = StringToPoints(value);
			}
		}

		/// <summary>
		/// Coordinates are truncated to int and every point, the last included, ends with ';':
		/// (3.7,-2) and (16,0) give "3,-2;16,0;".
		/// </summary>
		static private string PointsToString(List<Vector3> points)
		{
			StringBuilder stringBuilder = new StringBuilder();

			for(int i = 0; i < points.Count; ++i)
			{
				Vector3 point = points[i];
				stringBuilder.Append((int)point.x);
				stringBuilder.Append(",");
				stringBuilder.Append((int)point.y);
				stringBuilder.Append(";");
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Splitting "3,-2;16,0;" yields a trailing empty segment, which has one coord and is
		/// skipped. Segments that fail int parsing are dropped silently, so bad input shrinks the
		/// list instead of throwing.
		/// </summary>
		static private List<Vector3> StringToPoints(string value)
		{
			string[] strPoints = value.Split(';');
			List<Vector3> points = new List<Vector3>();

			for(int i = 0; i < strPoints.Length; ++i)
			{
				string[] coords = strPoints[i].Split(',');

				if(coords.Length != 2) continue;

				try
				{
					Vector3 point = new Vector3(int.Parse(coords[0]), int.Parse(coords[1]));
					points.Add(point);
				}
				catch(Exception) {}
			}

			return points;
		}

		/// <summary>
		/// Width and Height both go through boxCollider, which is only assigned in Awake; the
		/// setters always reset depth to 64.
		/// </summary>
		[Spawner(64)]
		public float Width {
			get {
				return boxCollider.size.x;
			}
			set {
				boxCollider.size = new Vector3(value, boxCollider.size.y, 64f);
			}
		}

		[Spawner(64)]
		public float Height {
			get {
				return boxCollider.size.y;
			}
			set {
				boxCollider.size = new Vector3(boxCollider.size.x, value, 64f);
			}
		}


		private void Awake()
		{
			boxCollider = GetComponent<BoxCollider>();
		}


		private void Start()
		{
			piranhas = new Piranha[piranhaSpawns.Count];

			// CreatePiranha divides by piranhas.Length, so the array must be allocated before this
			// loop runs.
			for(int i = 0; i < piranhas.Length; ++i)
			{
				piranhas[i] = CreatePiranha(piranhaSpawns[i], i);
			}
		}


		private void Update()
		{
			// Drops entries whose actor is null: colliders with no PlatformerActor, and actors
			// that Unity reports as destroyed.
			for(int i = 0; i < victims.Count;)
			{
				if(victims[i].actor == null)
				{
					victims.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}


		private Piranha CreatePiranha(Vector2 pos, int num)
		{
			var go = new GameObject("piranha");
			var obj = go.AddComponent<Piranha>();
			var sprite = go.AddComponent<SpriteRenderer>();
			var box = go.AddComponent<BoxCollider>();
			var rigidbody = go.AddComponent<Rigidbody>();

			rigidbody.isKinematic = true;
			rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
			box.size = new Vector3(4, 2, 10);
			sprite.sprite = fishSprite;
			sprite.sortingLayerName = "Characters";
			sprite.sortingOrder = -20;
			sprite.sharedMaterial = material;

			// The back reference gives the fish the shared victims list, sprites and sounds.
			obj.parent = this;
			go.transform.SetParent(transform, false);
			go.transform.localPosition = pos;
			go.layer = LayerMask.NameToLayer("Destroyable");
			// Splits the fish into four groups for staggered target searches; with 8 fish, index 5
			// gives 4*5/8 = 2.
			obj.num = 4 * num / piranhas.Length;

			return obj;
		}


		public void DrawGizmo()
		{
			Utils.DrawAreaGizmo(transform.position, new Vector2(Width, Height), new Color(1f, 0.5f, 0f, 0.7f));
		}


		List<Victim> victims = new List<Victim>();

		struct Victim
		{
			public Collider collider;
			public PlatformerActor actor;

			/// <summary>
			/// Equality uses only the collider, so OnTriggerExit can remove an entry with a Victim
			/// that carries just the collider.
			/// </summary>
			public override bool Equals(object obj)
			{
				if(obj is Victim) return ((Victim)obj).collider == this.collider;

				return false;
			}


			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}


		private void OnTriggerEnter(Collider c)
		{
			// Actor stays null when the collider has no attached rigidbody or that rigidbody has
			// no PlatformerActor.
			victims.Add(new Victim() { collider = c, actor = (c.attachedRigidbody != null) ? c.attachedRigidbody.GetComponent<PlatformerActor>() : null });
		}


		private void OnTriggerExit(Collider c)
		{
			victims.Remove(new Victim() { collider = c });
		}


		public class Piranha : MonoBehaviour
		{
			/// <summary>
			/// All motion constants apply per frame, not per second.
			/// </summary>
			const float acceleration     = 0.1f;
			const float drag             = 0.95f;
			const int biteDelay          = 40;

			public Piranhas parent   = null;

			PlatformerActor victim       = null;
			private SpriteRenderer spriteRenderer;
			public int num;
			/// <summary>
			/// Per-fish phase in [0,1] that desynchronises wobble, wander and sprite animation.
			/// </summary>
			private float random;
			private Vector2 velocity         = Vector2.zero;
			private Vector3 oldPos;
			private int biteProgress         = 0;
			/// <summary>
			/// Frames left during which the fish refuses targets and is pushed away.
			/// </summary>
			private int confusion            = 0;
			private float health             = 100;

			/// <summary>
			/// Counts overlapping liquid volumes; buoyances prevents one volume from being counted
			/// twice.
			/// </summary>
			private int isSwimming           = 0;
			List<Buoyancy> buoyances         = new List<Buoyancy>();


			void Start()
			{
				random = UnityEngine.Random.value;
				spriteRenderer = GetComponent<SpriteRenderer>();
			}


			void DestroyMessage(DestructionData data)
			{
				// Damage is ignored once health reaches zero; two hits of 40 leave 20 and confuse
				// the fish for 60 frames each time.
				if(health > 0)
				{
					health = health - data.hurt;
					confusion = 60;

					if(health <= 0)
					{
						Utils.GoreExplosion(transform.position, data.force, null, 10, 0);
						parent.splashSound.PlayOneShot(transform.position);
						Destroy(gameObject);
					}
				}
			}


			private void OnLiquidEnter(Buoyancy buoyancy)
			{
				if(buoyances.Contains(buoyancy) == false)
				{
					if(isSwimming == 0)
					{
						// Only on entering the first volume: the fish dives with a downward
						// velocity of 1.
						velocity.y = -1;
					}

					isSwimming++;
					buoyances.Add(buoyancy);
				}
			}


			private void OnLiquidExit(Buoyancy buoyancy)
			{
				if(buoyances.Contains(buoyancy))
				{
					buoyances.Remove(buoyancy);

					isSwimming--;

					if(isSwimming == 0)
					{
						// On leaving the last volume it leaps up at 1 and keeps its horizontal
						// sign at a random 0.5–0.9 speed.
						velocity.y = 1;
						velocity.x = Mathf.Sign(velocity.x) * UnityEngine.Random.Range(0.5f, 0.9f);
					}
				}
			}


			void Update()
			{
				if(GameManager.IsPaused) return;
				if(EditorManager.Instance.IsEditorMode) return;

				// Saved so Collide can undo this frame's move.
				oldPos = transform.position;
				var victims = parent.victims;
				PlatformerActor victim = this.victim;
				Vector2 dVel = Vector2.zero;
				float sqrDist = float.PositiveInfinity;
				float speed = 1;
				float voltage = 1;

				// The current target is kept only while it is in line of sight and swimming. Its
				// distance seeds sqrDist, so the search below switches only to something closer.
				if(victim != null)
				{
					bool visible = IsVictimVisible(victim, transform);

					if(visible)
					{
						dVel = victim.SightPosition - (Vector2)transform.position;
						sqrDist = dVel.sqrMagnitude;

						if(victim.platformer.isSwimming == 0)
						{
							this.victim = victim = null;
						}
					}
					else
					{
						this.victim = victim = null;
					}
				}

				if(confusion <= 0)
				{
					// Searches run one frame in four, with num offsetting the groups so the fish
					// don't all search on the same frame.
					if((GameManager.LevelFrames + num) % 4 == 0)
					{
						for(int i = 0; i < victims.Count; ++i)
						{
							var v = victims[i];

							if(v.actor == null) continue;

							var d = v.actor.SightPosition - (Vector2)transform.position;
							float sqr = d.sqrMagnitude;
							bool visible = IsVictimVisible(v.actor, transform);

							if(sqr < sqrDist && visible)
							{
								sqrDist = sqr;
								dVel = d;
								victim = v.actor;
								this.victim = v.actor;
							}
						}
					}
				}
				else
				{
					if(victim != null)
					{
						// While confused, the fish is pushed away from the target it held and then
						// drops it.
						velocity -= (victim.SightPosition - (Vector2)transform.position).normalized * 2;
					}

					this.victim = victim = null;
					confusion--;
				}

				// A zero vector stays zero, so no target means no thrust.
				dVel = dVel.normalized;

				if(victim != null)
				{
					// Advances the attack frame every 4 frames, offset by random*100 so fish
					// animate out of step.
					spriteRenderer.sprite = parent.attackSprites[(GameManager.LevelFrames / 4 + (int)(random*100)) % parent.attackSprites.Length];

					// Within sqrt(640) ≈ 25.3 units of a player holding a weapon, a positive dot
					// product between the weapon's facing and the fish-to-target direction
					// confuses the fish for 60 frames.
					if(sqrDist < 640 && victim.IsPlayer && victim.weapon != null)
					{
						float rt = victim.weapon.transform.eulerAngles.z * Mathf.Deg2Rad;
						Vector2 wRot = new Vector2(-(int)victim.Direction * Mathf.Cos(rt), Mathf.Sin(rt));
						float dot = Vector2.Dot(wRot, dVel);

						if(dot > 0)
						{
							confusion = 60;
							velocity -= (victim.SightPosition - (Vector2)transform.position).normalized * 0.5f;
						}
					}

					// Inside sqrt(312) ≈ 17.7 units the bite wind-up starts. At distance 13, speed
					// = 0.5 and voltage = 0.85 + 0.15*0.5 = 0.925, and at 10 units or less the
					// fish hovers. After 40 frames it charges at double speed.
					if(sqrDist < 312)
					{
						if(biteProgress < biteDelay)
						{
							speed *= Mathf.Max(0, (Mathf.Sqrt(sqrDist) - 10) / 6);
							voltage *= Mathf.Max(0.85f, 0.15f * (Mathf.Sqrt(sqrDist) - 10) / 6 + 0.85f);
							++biteProgress;
						}
						else
						{
							speed *= 2;

							// A bite needs a distance under 4. It hurts for 15, knocks the fish in
							// a random direction and restarts the wind-up.
							if(sqrDist < 16)
							{
								velocity = 1.4f * UnityEngine.Random.insideUnitCircle;
								victim.HurtMessage(15, transform.position, dVel);
								parent.biteSound.PlayOneShot(transform.position);
								biteProgress = 0;
							}
						}
					}
					else
					{
						biteProgress = 0;
					}

					// Roughly 0.3% chance per frame.
					if(UnityEngine.Random.value > 0.997f)
					{
						parent.attackSound.PlayOneShot(transform.position);
					}
				}
				else
				{
					spriteRenderer.sprite = parent.fishSprite;
					biteProgress = 0;

					if(isSwimming > 0)
					{
						// Idle drift: slow sine wander plus a rare random burst.
						velocity.x += Mathf.Cos(Time.time * 0.4f + random * 20) * 0.01f;
						velocity.y += Mathf.Sin(Time.time * 0.71f + random * 11.3f) * 0.02f;

						if(UnityEngine.Random.value > 0.997f)
						{
							velocity += 1.1f * UnityEngine.Random.insideUnitCircle;
						}
					}
				}

				if(isSwimming == 0)
				{
					// Out of liquid the fish falls at 0.071 per frame. Voltage is reset so only
					// drag damps it.
					velocity.y -= 0.071f;
					voltage = 1;
				}
				else
				{
					if(victim != null)
					{
						// Thrust toward the target plus a small perpendicular sway.
						velocity += dVel * acceleration * speed +
							new Vector2(dVel.y, -dVel.x) * Mathf.Sin(Time.time * (1.3f + random * 0.5f) + random * 7.123f) * 0.02f;
					}
				}

				// With voltage 0.925, speed decays by 0.95*0.925 ≈ 0.879 per frame.
				velocity *= drag * voltage;
				float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
				transform.rotation = Quaternion.Euler(0, 0, angle);
				// Moves in the container's local space; the sprite is rotated to face the
				// velocity.
				transform.localPosition += (Vector3)velocity;

				this.Collide();
			}


			private void Collide()
			{
				// Any overlap with level obstacles stops the fish and puts it back at oldPos.
				if(LevelManager.Instance.Foreground.CheckMask(transform.position, GameManager.levelObstacleMask))
				{
					velocity *= 0;

					transform.position = oldPos;
				}
			}


			private static bool IsVictimVisible(PlatformerActor victim, Transform thisTransform)
			{
				Vector2 dir = victim.SightPosition - (Vector2)thisTransform.position;

				// Visible means no obstacle lies on the ray from the fish to the target's sight
				// point within that distance.
				return !Physics.Raycast(thisTransform.position, dir, Mathf.Sqrt(dir.sqrMagnitude), GameManager.levelObstacleMask);
			}
		}


		/// <summary>
		/// Edits points relative to the spawner's position. Points is only assigned by SetData, so
		/// SetData must run before DrawGizmos.
		/// </summary>
		private class PointsCustomEditor : SpawnerCustomEditor
		{
			private List<Vector3> points;
			/// <summary>
			/// -1 means no point is selected.
			/// </summary>
			private int selected              = -1;
			private bool gizmosChanged        = false;


			public override void DrawEditor(ref bool changed)
			{
				GUILayout.Label("CTRL - Create piranha");
				GUILayout.Label("ALT - Delete piranha");
				// Reports a change once, then clears the flag.
				changed = gizmosChanged;
				gizmosChanged = false;
			}


			public override void DrawGizmos()
			{
				Color prevColor = GUI.color;
				GUI.color = Color.cyan;

				for(int i = 0; i < points.Count; ++i)
				{
					var point = points[i] + spawner.transform.position;
					DrawPoint(point);
				}

				HandleEvents();

				GUI.color = prevColor;
			}


			private void HandleEvents()
			{
				var tile = Pixelation.Instance.EditorCursorPosition;

				if(UnityEngine.Event.current.type == UnityEngine.EventType.MouseDown)
				{
					// Ctrl-click appends a point under the cursor and selects it for dragging. Any
					// other click selects the closest point within the radius argument 8, and Alt
					// also deletes it.
					if(EditorManager.Instance.IsCtrl)
					{
						points.Add((tile - (Vector2)spawner.transform.position));
						selected = points.Count - 1;
					}
					else
					{
						selected = MathExt.ChooseClosest(points, (tile - (Vector2)spawner.transform.position), 8f);

						if(EditorManager.Instance.IsAlt && selected >= 0)
						{
							points.RemoveAt(selected);
							selected = -1;
							gizmosChanged = true;
						}
					}
				}

				// Dragging moves the selected point; the change is only flagged on MouseUp.
				if(UnityEngine.Event.current.type == UnityEngine.EventType.MouseDrag && selected >= 0)
				{
					points[selected] = (Pixelation.Instance.EditorCursorPosition - (Vector2)spawner.transform.position);
				}

				if(UnityEngine.Event.current.type == UnityEngine.EventType.MouseUp && selected >= 0)
				{
					selected = -1;
					gizmosChanged = true;
				}
			}


			public override object GetData()
			{
				return Piranhas.PointsToString(points);
			}


			public override void SetData(object data)
			{
				// Accepts the same "x,y;" text that PointsToString produces.
				points = Piranhas.StringToPoints(data.ToString());
			}


			private static void DrawPoint(Vector2 pos)
			{
				pos = Pixelation.Instance.GameWorldToScreen(pos);
				GUIStyle style = new GUIStyle(GUI.skin.label);
				style.alignment = TextAnchor.MiddleCenter;
				// Draws a 30x30 cyan label centred on the point's screen position.
				GUI.Label(new Rect(pos.x - 15, pos.y - 15, 30, 30), "><>", style);
			}
		}
	}
}
