using Butcher.Game.Actors;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.Animations
{
	/// <summary>
	/// Drives an actor's Animator and sprites: aim and weapon angle, walking, jumping, running,
	/// melee, shooting, the hurt blink and sorting layer swaps.
	/// </summary>
	public class ActorAnimation : MonoBehaviour
	{
		[SerializeField]
		private Animator animator;

		/// <summary>
		/// The eyes: the point the actor aims and sees from.
		/// </summary>
		[SerializeField]
		private Transform aimPoint;

		/// <summary>
		/// Turned toward the aim; holds the weapon.
		/// </summary>
		[SerializeField]
		private Transform weaponPivot;

		/// <summary>
		/// Sprites that blink and change sorting layer; all child sprites when empty.
		/// </summary>
		[SerializeField]
		private SpriteRenderer[] renderers;

		[SerializeField]
		private int meleeFrames = 40;

		[SerializeField]
		private int blinkFrames = 12;

		[SerializeField]
		private Color blinkColor = Color.red;

		[SerializeField]
		private float recoilPerKick = 0.5f;

		[SerializeField]
		private float maxRecoil = 3f;

		[HideInInspector]
		public float weaponAngle;

		private static readonly int walkingHash = Animator.StringToHash("Walking");
		private static readonly int jumpingHash = Animator.StringToHash("Jumping");
		private static readonly int runningHash = Animator.StringToHash("Running");
		private static readonly int velocityYHash = Animator.StringToHash("VelocityY");
		private static readonly int mirrorHash = Animator.StringToHash("Mirror");
		private static readonly int lowHealthHash = Animator.StringToHash("IsLowHealth");
		private static readonly int meleeHash = Animator.StringToHash("Melee");
		private static readonly int shootHash = Animator.StringToHash("Shoot");
		private static readonly int aimAngleHash = Animator.StringToHash("AimAngle");

		private PlatformerActor actor;
		private Transform weapon;
		private Vector3 weaponPivotPosition;
		private float recoil;
		private int meleeLeft;
		private int blinkLeft;
		private Color[] colors;
		private string[] savedSortingLayers;
		private bool walking;
		private bool jumping;
		private bool running;
		private bool isLowHealth;

		public Vector3 AimPosition
		{
			get { return aimPoint != null ? aimPoint.position : transform.position; }
		}

		public bool IsMelee
		{
			get { return meleeLeft > 0; }
		}

		public bool Walking
		{
			get { return walking; }
			set
			{
				walking = value;
				SetBool(walkingHash, value);
			}
		}

		public bool Jumping
		{
			get { return jumping; }
			set
			{
				jumping = value;
				SetBool(jumpingHash, value);
			}
		}

		public bool Running
		{
			get { return running; }
			set
			{
				running = value;
				SetBool(runningHash, value);
			}
		}

		public float velocityY
		{
			set { SetFloat(velocityYHash, value); }
		}

		/// <summary>
		/// Playback speed of the animations.
		/// </summary>
		public float Speed
		{
			get { return animator != null ? animator.speed : 1f; }
			set
			{
				if (animator != null)
				{
					animator.speed = value;
				}
			}
		}

		/// <summary>
		/// -1 while moving against the facing direction, so the walk plays backwards.
		/// </summary>
		public float Mirror
		{
			set { SetFloat(mirrorHash, value); }
		}

		public bool IsLowHealth
		{
			get { return isLowHealth; }
			set
			{
				isLowHealth = value;
				SetBool(lowHealthHash, value);
			}
		}

		private void Awake()
		{
			actor = GetComponent<PlatformerActor>();

			if (renderers == null || renderers.Length == 0)
			{
				renderers = GetComponentsInChildren<SpriteRenderer>(true);
			}

			colors = new Color[renderers.Length];
			for (int i = 0; i < renderers.Length; i++)
			{
				colors[i] = renderers[i].color;
			}

			if (weaponPivot != null)
			{
				weaponPivotPosition = weaponPivot.localPosition;
			}
		}

		private void Update()
		{
			if (meleeLeft > 0)
			{
				meleeLeft--;
				if (meleeLeft == 0)
				{
					SetBool(meleeHash, false);
				}
			}

			if (blinkLeft > 0)
			{
				blinkLeft--;
				// Every other pair of frames shows the blink colour.
				bool tinted = blinkLeft > 0 && (blinkLeft / 2) % 2 == 0;
				for (int i = 0; i < renderers.Length; i++)
				{
					if (renderers[i] != null)
					{
						renderers[i].color = tinted ? blinkColor : colors[i];
					}
				}
			}

			if (recoil > 0f)
			{
				recoil = Mathf.MoveTowards(recoil, 0f, recoilPerKick);
				PlaceWeaponPivot();
			}
		}

		/// <summary>
		/// Aims at a world point, as seen from the eyes.
		/// </summary>
		public void LookAtGlobal(Vector2 worldPoint)
		{
			LookAt(worldPoint - (Vector2)AimPosition);
		}

		/// <summary>
		/// Aims along a direction relative to the actor.
		/// </summary>
		public void LookAt(Vector2 relative)
		{
			if (relative.sqrMagnitude > 0f)
			{
				weaponAngle = Mathf.Atan2(relative.y, relative.x) * Mathf.Rad2Deg;
			}

			SetFloat(aimAngleHash, weaponAngle);

			if (weaponPivot != null)
			{
				// The visual is mirrored when facing left, so the local angle is mirrored too.
				bool facingLeft = actor != null && actor.Direction == CharacterDirection.LEFT;
				weaponPivot.localRotation = Quaternion.Euler(0f, 0f, facingLeft ? 180f - weaponAngle : weaponAngle);
			}
		}

		/// <summary>
		/// A shot: plays the shoot animation and pushes the weapon back by the kick.
		/// </summary>
		public void Shoot(Vector2 kickVelocity)
		{
			SetTrigger(shootHash);
			recoil = Mathf.Min(maxRecoil, recoil + kickVelocity.magnitude * recoilPerKick);
			PlaceWeaponPivot();
		}

		public void Melee()
		{
			meleeLeft = meleeFrames;
			SetBool(meleeHash, true);
		}

		public void InterruptMelee()
		{
			meleeLeft = 0;
			SetBool(meleeHash, false);
		}

		public void HurtBlink()
		{
			blinkLeft = blinkFrames;
		}

		public void SetTempSortingLayer(string layerName)
		{
			List<SpriteRenderer> all = AllRenderers();
			if (savedSortingLayers == null)
			{
				savedSortingLayers = new string[all.Count];
				for (int i = 0; i < all.Count; i++)
				{
					savedSortingLayers[i] = all[i].sortingLayerName;
				}
			}

			for (int i = 0; i < all.Count; i++)
			{
				all[i].sortingLayerName = layerName;
			}
		}

		public void RestoreSortingLayer()
		{
			if (savedSortingLayers == null)
			{
				return;
			}

			List<SpriteRenderer> all = AllRenderers();
			for (int i = 0; i < all.Count && i < savedSortingLayers.Length; i++)
			{
				all[i].sortingLayerName = savedSortingLayers[i];
			}

			savedSortingLayers = null;
		}

		public void SetCustomTrigger(int animatorHash)
		{
			SetTrigger(animatorHash);
		}

		/// <summary>
		/// The weapon now held; it swaps sorting layers with the actor.
		/// </summary>
		public void SetWeaponSpot(Transform weaponTransform)
		{
			weapon = weaponTransform;
		}

		private List<SpriteRenderer> AllRenderers()
		{
			List<SpriteRenderer> all = new List<SpriteRenderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i] != null)
				{
					all.Add(renderers[i]);
				}
			}

			if (weapon != null)
			{
				SpriteRenderer[] weaponRenderers = weapon.GetComponentsInChildren<SpriteRenderer>(true);
				for (int i = 0; i < weaponRenderers.Length; i++)
				{
					if (!all.Contains(weaponRenderers[i]))
					{
						all.Add(weaponRenderers[i]);
					}
				}
			}

			return all;
		}

		private void PlaceWeaponPivot()
		{
			if (weaponPivot != null)
			{
				weaponPivot.localPosition = weaponPivotPosition - weaponPivot.localRotation * Vector3.right * recoil;
			}
		}

		private void SetBool(int hash, bool value)
		{
			if (animator != null)
			{
				animator.SetBool(hash, value);
			}
		}

		private void SetFloat(int hash, float value)
		{
			if (animator != null)
			{
				animator.SetFloat(hash, value);
			}
		}

		private void SetTrigger(int hash)
		{
			if (animator != null)
			{
				animator.SetTrigger(hash);
			}
		}
	}
}
