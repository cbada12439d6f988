using System.Collections.Generic;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.PickUps
{
	/// <summary>
	/// An item the player collects by touching it: a weapon (or its ammo when the player has it),
	/// inventory items, health and armor. It is taken when any of it was of use, then shows its
	/// message and deactivates; a player who could use none of it leaves it lying.
	/// </summary>
	public class GenericPickUp : MonoBehaviour
	{
		[SerializeField]
		private WeaponName weapon = WeaponName.NONE;

		/// <summary>
		/// Ammo given with the weapon; -1 gives the weapon's default bonus.
		/// </summary>
		[SerializeField]
		private int weaponAmmo = -1;

		[SerializeField]
		private Inventory.AmountConfig[] items = new Inventory.AmountConfig[0];

		[SerializeField]
		private float health;

		[SerializeField]
		private float armor;

		/// <summary>
		/// Whether health and armor may go past the actor's start health.
		/// </summary>
		[SerializeField]
		private bool exceed100;

		/// <summary>
		/// Shown when taken; empty shows the names of the items taken.
		/// </summary>
		[SerializeField]
		private string message = string.Empty;

		[SerializeField]
		private FMODAudioSource pickUpSound;

		private void OnTriggerEnter(Collider other)
		{
			TryPickUp(other);
		}

		private void OnTriggerStay(Collider other)
		{
			TryPickUp(other);
		}

		private void TryPickUp(Collider other)
		{
			if (!gameObject.activeSelf || (EditorManager.Instance != null && EditorManager.Instance.IsEditorMode))
			{
				return;
			}

			PlatformerActor actor = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<PlatformerActor>() : other.GetComponentInParent<PlatformerActor>();
			if (actor == null || !actor.IsPlayer || actor.IsDead || actor.IsCorpse)
			{
				return;
			}

			if (GiveTo(actor))
			{
				if (pickUpSound != null)
				{
					pickUpSound.PlayOneShot(transform.position);
				}
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Gives the actor what it can use; true when anything was given.
		/// </summary>
		private bool GiveTo(PlatformerActor actor)
		{
			bool taken = false;
			List<string> names = new List<string>();

			if (weapon != WeaponName.NONE && !actor.IsWeaponMaxed(weapon))
			{
				bool hadWeapon = actor.IsWeaponPickedUp(weapon);
				actor.GiveWeapon(weapon, weaponAmmo);
				if (hadWeapon && actor.connectedHud != null)
				{
					WeaponManager.DisplayPickUpMessage(actor.connectedHud, weapon);
				}
				taken = true;
			}

			Inventory inventory = actor.inventory;
			if (inventory != null)
			{
				for (int i = 0; i < items.Length; i++)
				{
					InventoryItem item = items[i].item;
					if (inventory.IsMax(item))
					{
						continue;
					}

					int amount = items[i].amount;
					if (item <= InventoryItem.CHAINSAW_BLOOD)
					{
						// Ammo follows the difficulty's pickup multiplier, as weapon ammo does.
						amount = Mathf.Max(1, Mathf.RoundToInt(amount * ConstSettingsManager.GetDifficultyAmmoPickupMultiplier()));
						inventory[item] += amount;
						actor.NotifyAmmoChange(item);
					}
					else
					{
						inventory[item] += amount;
						actor.NotifyItemChange(item);
					}

					names.Add(amount > 1 ? amount + " " + Inventory.ItemToDisplayString(item) : Inventory.ItemToDisplayString(item));
					taken = true;
				}
				actor.UpdateUpgrades();
			}

			if (health > 0f && actor.HealMessage(health * ConstSettingsManager.GetDifficultyHealthPickupMultiplier(), exceed100))
			{
				names.Add("Health");
				taken = true;
			}

			if (armor > 0f && actor.ArmorMesssage(armor, exceed100))
			{
				names.Add("Armor");
				taken = true;
			}

			if (taken && actor.connectedHud != null)
			{
				if (message.Length > 0)
				{
					actor.connectedHud.SetMessage(message);
				}
				else if (names.Count > 0)
				{
					actor.connectedHud.SetMessage(string.Join(", ", names.ToArray()));
				}
			}

			return taken;
		}
	}
}
