/*
 * Circuit-driven portal that moves bodies to a linked target portal. Start resolves the target by
 * name and registers itself as that target's source. When a signal switches the portal on or off,
 * it shows or hides its light and animator, pushes its colliders 1000 units away while off, and
 * refreshes the animations of both linked portals. A trigger calls ProcessTeleport, whose
 * coroutine hides the body, plays the spawn effect in two 11-frame phases and re-enables the body
 * at the target.
 */
using System.Collections;
using UnityEngine;
using Butcher.Game.Level;
using Butcher.InGameEditor;
using Butcher.Game.SpawnEffects;
using Butcher.Game.Actors;

namespace Butcher.Game.Objects
{
	public class Portal : CircuitElement
	{
		private static int inAnimationHash			               = Animator.StringToHash("PortalIn");
		private static int brokenAnimationHash		               = Animator.StringToHash("PortalBroken");
		[SerializeField]
		private Animator portalAnimator                            = null;
		[SerializeField]
		private GameObject activeLight                             = null;
		[SerializeField]
		private SpawnEffect spawnEffect                            = null;
		[SerializeField]
		private Collider[] colliders                               = null;
		[SerializeField]
		private SpriteRenderer animationSprite                     = null;
		[SerializeField]
		private SpriteRenderer lightSprite                         = null;
		[SerializeField]
		private Color inColor;
		[SerializeField]
		private Color outColor;
		[SerializeField]
		private Color brokenColor;
		[SerializeField]
		private float lightColorMultiplier                         = 0.4f;
		private bool isOn                                          = false;
		/// <summary>
		/// Wrapped in ^…$ so the whole spawn name must match, but any regex characters in it still
		/// act as pattern syntax.
		/// </summary>
		[Spawner("")]
		private string targetPortalName;
		private bool isReceiver                                    = false;
		private Portal targetPortal                                = null;
		private Portal sourcePortal                                = null;

		[Spawner(false)]
		public bool IsReceiver {
			get {
				return isReceiver;
			}
			set {
				isReceiver = value;
				UpdateAnimation();
			}
		}


		private void PreRespawn()
		{
			UpdateState();
		}


		private void Start()
		{
			if(!EditorManager.Instance.IsEditorMode)
			{
				// An empty name or editor mode leaves the portal unlinked.
				if(targetPortalName.Length > 0)
				{
					Spawn spawn = LevelManager.Instance.FindSpawn(new System.Text.RegularExpressions.Regex("^" + targetPortalName + "$", System.Text.RegularExpressions.RegexOptions.Compiled));

					if(spawn != null)
					{
						targetPortal = spawn.GetComponent<Portal>();

						if(targetPortal != null)
						{
							// The back link lets the receiver judge from its source whether it is
							// broken.
							targetPortal.sourcePortal = this;
							targetPortal.UpdateAnimation();
						}
					}
					else
					{
						targetPortal = null;
					}
				}
			}

			UpdateAnimation();
		}


		public void ProcessTeleport(Collider c)
		{
			// Teleports only from a sender, and only when the target exists, is on and the body is
			// active.
			if(!isReceiver)
			{
				if(c.attachedRigidbody != null)
				{
					if(targetPortal != null && targetPortal.isOn)
					{
						if(c.attachedRigidbody.gameObject.activeSelf)
						{
							StartCoroutine(Teleport(c));
						}
					}
				}
			}
		}


		private IEnumerator Teleport(Collider c)
		{
			GameObject go = c.attachedRigidbody.gameObject;
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			// Deactivating first keeps the body from retriggering while the coroutine waits.
			c.attachedRigidbody.gameObject.SetActive(false);

			Vector3 pos = targetPortal.transform.position;
			Vector3 start = go.transform.position;
			// Keeps the body's offset from this portal: a body 2 units left of it starts the
			// return effect 2 units left of the target.
			Vector3 effectStart = pos - (transform.position - start);
			// Keeps the body's original depth.
			Vector3 end = new Vector3(pos.x, pos.y, start.z);
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			int maxFrames = 10;
			spawnEffect.StartRespawn(start);

			// i runs 0..10, so 11 frames with t from 0 to 1.
			for(int i = 0; i <= maxFrames; ++i)
			{
				float t = (float)i / (float)maxFrames;
				spawnEffect.ProcessRespawn(Vector3.Lerp(start, transform.position, t), t);
				yield return frame;
			}

			// The body may have been destroyed during the wait.
			if(go != null)
			{
				go.transform.position = end;

				if(actor != null)
				{
					actor.platformer.position = end;
					actor.platformer.ResetSwimming();
				}

				for(int i = 0; i <= maxFrames; ++i)
				{
					float t = (float)i / (float)maxFrames;
					spawnEffect.ProcessRespawn(Vector3.Lerp(effectStart, end, t), 1 - t);
					yield return frame;
				}

				spawnEffect.FinishRespawn(pos);
				go.gameObject.SetActive(true);

				// Bodies without an actor also get their rigidbody moved, since only actors have
				// their platformer position set above.
				if(actor == null)
				{
					c.attachedRigidbody.position = end;
				}
			}
		}


		private void UpdateState()
		{
			activeLight.SetActive(isOn);
			portalAnimator.gameObject.SetActive(isOn);
			// When off, the colliders are pushed 1000 units along depth so nothing can touch them.
			Vector3 offset = Vector3.forward * (isOn ? 0 : 1000);

			for(int i = 0; i < colliders.Length; ++i)
			{
				colliders[i].transform.localPosition = offset;
			}
		}


		private void UpdateAnimation()
		{
			if(!portalAnimator.isInitialized) return;

			if(!EditorManager.Instance.IsEditorMode)
			{
				// A sender with no active target, or a receiver with no active source, shows as
				// broken. Editor mode never shows broken.
				if(((targetPortal == null || !targetPortal.isOn) && !isReceiver) || ((sourcePortal == null || !sourcePortal.isOn) && isReceiver))
				{
					portalAnimator.SetBool(brokenAnimationHash, true);
					SetColor(brokenColor);
					return;
				}
			}

			portalAnimator.SetBool(brokenAnimationHash, false);

			if(isReceiver)
			{
				portalAnimator.SetBool(inAnimationHash, false);
				SetColor(outColor);
			}
			else
			{
				portalAnimator.SetBool(inAnimationHash, true);
				SetColor(inColor);
			}
		}


		private void SetColor(Color c)
		{
			animationSprite.color = c;
			Color lColor = c * lightColorMultiplier;
			// The light uses the tint scaled by lightColorMultiplier but stays fully opaque.
			lColor.a = 1;
			lightSprite.color = lColor;
		}


		protected override void SetState(double state, ref bool autoBroadcast)
		{
			bool isOn = CircuitSignal.IsON(state);

			// Only a real on/off change refreshes the visuals; the raw state is always stored.
			if(isOn != this.isOn)
			{
				this.isOn = isOn;

				if(targetPortal != null)
				{
					targetPortal.UpdateAnimation();
				}

				if(sourcePortal != null)
				{
					sourcePortal.UpdateAnimation();
				}

				UpdateState();
			}

			this.state = state;
		}
	}
}
