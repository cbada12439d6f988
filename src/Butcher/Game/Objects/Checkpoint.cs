/*
 * Marks respawn points that the player activates by entering the trigger, and retires them as play
 * moves on. A static activeCheckpoint holds the current respawn point. A static dictionary maps
 * each non-empty group name to its checked members, so one group acts as a stack: the newest
 * checked member is active, and when it is used the previous one takes over. Circuit signals can
 * switch a checkpoint on, and being used switches it off for good. ResetCheckpoints clears both
 * statics.
 */
using System.Collections;
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(Collider)), RequireComponent(typeof(Animator))]
	public class Checkpoint : CircuitElement
	{
		public static Checkpoint activeCheckpoint = null;

		/// <summary>
		/// Start destroys the checkpoint when the story difficulty is at this level or higher,
		/// except in editor mode.
		/// </summary>
		const Difficulty disableOnDifficulty = Difficulty.THE_HARDEST;

		[SerializeField]
		FMODAudioSource activationSounds;

		[SerializeField]
		FMODAudioSource destructionSounds;

		BoxCollider ownCollider;
		Animator ownAnimator;

		[SpawnerAttribute(true)]
		public bool initialOn = true;

		bool isChecked = false;
		bool isOn = false;

		[SpawnerAttribute("")]
		string group = string.Empty;

		[SpawnerAttribute(16f)]
		public float Height
		{
			get
			{
				return ownCollider.size.y;
			}
			set
			{
				ownCollider.size = new Vector3(ownCollider.size.x, value, ownCollider.size.z);
			}
		}

		[SpawnerAttribute(false)]
		bool attachToDoorBelow = false;

		public bool IsUsed
		{
			get { return isUsed; }
		}

		public void DrawGizmo()
		{
			Utils.DrawAreaGizmo(transform.position + ownCollider.center, new Vector2(ownCollider.size.x, Height), new Color(0f, 1f, 1f, 0.4f));
		}

		[SerializeField]
		Vector2 respawnOffset = Vector2.zero;

		bool isUsed = false;

		/// <summary>
		/// Shared by all instances. Start creates each list on first use, and OnTriggerEnter
		/// appends members in the order the player checks them.
		/// </summary>
		static Dictionary<string, List<Checkpoint>> groups = new Dictionary<string, List<Checkpoint>>();

		List<Checkpoint> ownGroup = null;

		ParticleSystemData sparkParticles;

		public Vector2 RespawnPoint
		{
			get { return (Vector2)transform.position + respawnOffset; }
		}

		public static void ResetCheckpoints()
		{
			groups.Clear();
			activeCheckpoint = null;
		}

		void Awake()
		{
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");

			ownAnimator = GetComponent<Animator>();
			ownCollider = GetComponent<BoxCollider>();
		}

		void Start()
		{
			if ((disableOnDifficulty <= SaveGame.saveData.storyDifficulty) && !InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				Destroy(gameObject);
				return;
			}

			if (attachToDoorBelow && !InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				StartCoroutine(AttachToDoor());
			}

			if (initialOn)
			{
				SetOn(true);
			}

			// Checkpoints with the same group name share one list from the static dictionary.
			if ((group != string.Empty) && (ownGroup == null))
			{
				if (!groups.TryGetValue(group, out ownGroup))
				{
					ownGroup = new List<Checkpoint>();
					groups[group] = ownGroup;
				}
			}
		}

		IEnumerator AttachToDoor()
		{
			var waitForFrame = new WaitForEndOfFrame();

			while (true)
			{
				RaycastHit hit;
				// Casts from 8 units above the checkpoint down 16 units, so hits reach 8 units
				// below it. It retries each frame until something is hit, then stops whether or
				// not that is a door.
				if (Physics.Raycast(this.transform.position + Vector3.up * 8, Vector3.down, out hit, 16, (int)GameManager.levelObstacleMask))
				{
					if (hit.collider.attachedRigidbody != null)
					{
						var door = hit.collider.attachedRigidbody.gameObject.GetComponent<Door>();
						if (door != null)
						{
							// Passing true keeps the current world position, so the checkpoint
							// then rides along with the door.
							this.transform.SetParent(door.transform, true);
						}
					}

					break;
				}

				yield return waitForFrame;
			}
		}

		void OnTriggerEnter(Collider collider)
		{
			if (InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				return;
			}

			if (isChecked || isUsed)
			{
				return;
			}

			// Only the player's own rigidbody counts, and only while the checkpoint is on.
			if (isOn &&
				(collider.attachedRigidbody != null) &&
				(ScriptEnvironment.CurrentLevel.player != null) &&
				(collider.attachedRigidbody.gameObject == ScriptEnvironment.CurrentLevel.player.gameObject))
			{
				SetChecked(true);

				if (activeCheckpoint != null)
				{
					// A previous checkpoint in the same non-empty group survives as a fallback,
					// while any other previous one is used up with its whole group. Example: A1
					// and A2 in group A are checked in turn and A1 survives; checking B1 then uses
					// both A1 and A2.
					if (activeCheckpoint.group != this.group || this.group == string.Empty)
					{
						activeCheckpoint.UseGroup();
					}
				}

				activeCheckpoint = this;
				if (ownGroup != null)
				{
					ownGroup.Add(this);
				}
			}
		}

		public void Destroy()
		{
			Use();
		}

		public void UseGroup()
		{
			if (ownGroup != null)
			{
				for (int i = 0; i < ownGroup.Count; i++)
				{
					ownGroup[i].SetUsed();
				}

				// Emptying the list leaves the group with no fallback.
				ownGroup.Clear();
			}
			else
			{
				Use();
			}
		}

		/// <summary>
		/// Disables the checkpoint and plays some FX
		/// Removes it from the active group
		/// </summary>
		public void Use()
		{
			if (isUsed) return;

			// SetUsed first clears activeCheckpoint if this one was active. The steps below may
			// then hand it to the last member left: with list [A1, A2], A2.Use() makes A1 active.
			SetUsed();

			if (ownGroup != null)
			{
				ownGroup.Remove(this);

				if (ownGroup.Count > 0)
				{
					activeCheckpoint = ownGroup[ownGroup.Count - 1];
				}
			}
		}

		void SetUsed()
		{
			// The guard stops repeated calls, such as UseGroup reaching members already used, from
			// playing the sound and sparks twice.
			if (isUsed) return;

			isUsed = true;

			SetChecked(false);
			SetOn(false);

			if (activeCheckpoint == this)
			{
				activeCheckpoint = null;
			}

			destructionSounds.PlayOneShot(transform.position);
			StartCoroutine(SparksShooting());
		}

		IEnumerator SparksShooting()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			int frames = 40;

			for (int i = 0; i < frames; i++)
			{
				// Emission tapers from 3 sparks per frame at i = 0 to 1 around i = 30, and to none
				// from i = 34, since 3 * (1 - 34/40) = 0.45 rounds to 0.
				int amount = Mathf.RoundToInt(3 * (1f - (float)i / frames));
				for (int j = 0; j < amount; j++)
				{
					SharedParticleSystem.Emit(sparkParticles, 1, RespawnPoint, Random.value * 300, Random.value * 0.05f);
				}

				yield return frame;
			}
		}

		protected override void SetState(double signal, ref bool autoBroadcast)
		{
			state = signal;
			// An ON signal only switches on a checkpoint that is off and unused, and OFF never
			// switches it off. autoBroadcast stays true, so the stored signal is passed on.
			if (!isOn && !isUsed)
			{
				if (CircuitSignal.IsON(signal))
				{
					SetOn(true);
				}
			}
		}

		void SetChecked(bool b)
		{
			isChecked = b;
			ownAnimator.SetBool("IsChecked", b);
			if (b)
			{
				activationSounds.PlayOneShot(transform.position);
			}
		}

		public void SetOn(bool b)
		{
			isOn = b;
			ownAnimator.SetBool("IsOn", b);
		}
	}
}
