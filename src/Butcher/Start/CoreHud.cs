using System.Collections.Generic;
using Butcher.Game;
using Butcher.Game.Components;
using Butcher.Game.UI;
using Butcher.Game.UI.HUDElements;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Start
{
	/// <summary>
	/// The player's HUD prefab "player1", which Pixelation instantiates under the pixel camera: a
	/// labelled text for each value the game sends, the current weapon's name, weapon slots and
	/// items that show while held, the selected slot's marker, the face, the hurt noise, the
	/// low-health warning, and the message boxes.
	/// </summary>
	public static class CoreHud
	{
		public static HUD Prefab()
		{
			GameObject root = new GameObject("HUD player1");
			root.MarkAsPrefabStandIn();
			root.AddComponent<Canvas>();
			HUD hud = root.AddComponent<HUD>();
			hud.hudName = "player1";

			List<HUD.HUDEntry> entries = new List<HUD.HUDEntry>();
			foreach (string field in new[] { "health", "armor", "ammo", "ammo_cap", "locked_ammo" })
			{
				entries.Add(Entry(field, Number(root, field)));
			}

			// The current weapon's name, by WeaponName; one at a time.
			HUDEnableList type = Child(root, "wpn_type").AddComponent<HUDEnableList>();
			string[] names = System.Enum.GetNames(typeof(WeaponName));
			type.values = new HUDValue[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				type.values[i] = Shown(root, "wpn_type " + names[i], "weapon: " + names[i]);
			}
			entries.Add(Entry("wpn_type", type));

			// Weapon slots: the slot's number shows while the weapon is held, the marker of the
			// selected one only.
			HUDList available = Child(root, "wpn_avail").AddComponent<HUDList>();
			HUDEnableList selected = Child(root, "wpn_select").AddComponent<HUDEnableList>();
			available.values = new HUDValue[WeaponManager.MaxHUDIndex + 1];
			selected.values = new HUDValue[WeaponManager.MaxHUDIndex + 1];
			for (int slot = 0; slot <= WeaponManager.MaxHUDIndex; slot++)
			{
				available.values[slot] = Shown(root, "slot " + (slot + 1), (slot + 1).ToString());
				selected.values[slot] = Shown(root, "selected " + (slot + 1), "[" + (slot + 1) + "]");
			}
			entries.Add(Entry("wpn_avail", available));
			entries.Add(Entry("wpn_select", selected));

			// Items by InventoryItem: ammo counts, and the keys and upgrades while held.
			HUDInventoryItemList ammo = Child(root, "ammo_list").AddComponent<HUDInventoryItemList>();
			HUDInventoryItemList items = Child(root, "item").AddComponent<HUDInventoryItemList>();
			List<HUDInventoryItemList.InventoryItemConfig> ammoConfig = new List<HUDInventoryItemList.InventoryItemConfig>();
			List<HUDInventoryItemList.InventoryItemConfig> itemConfig = new List<HUDInventoryItemList.InventoryItemConfig>();
			foreach (InventoryItem item in System.Enum.GetValues(typeof(InventoryItem)))
			{
				if (item <= InventoryItem.CHAINSAW_BLOOD)
				{
					ammoConfig.Add(new HUDInventoryItemList.InventoryItemConfig { item = item, value = Number(root, item.ToString()) });
				}
				else
				{
					itemConfig.Add(new HUDInventoryItemList.InventoryItemConfig { item = item, value = Shown(root, item.ToString(), item.ToString().Replace('_', ' ')) });
				}
			}
			SceneFields.Set(ammo, "config", ammoConfig.ToArray());
			SceneFields.Set(items, "config", itemConfig.ToArray());
			entries.Add(Entry("ammo_list", ammo));
			entries.Add(Entry("item", items));

			// The health also drives the face (100 at the start; a blank placeholder of each view
			// for each level, and the dead face), the hurt noise, shown for a second after a drop,
			// and the low-health warning, shown at a quarter of the most health or less as the
			// actor's own low-health state is.
			GameObject faceObject = Child(root, "Face");
			faceObject.AddComponent<Image>();
			HUDFace face = faceObject.AddComponent<HUDFace>();
			SceneFields.Set(face, "faces", new[] { Face("face 1", 1), Face("face 25", 25), Face("face 50", 50), Face("face 75", 75), Face("face 100", 100) });
			SceneFields.Set(face, "dead", Face("face dead", 0));
			SceneFields.Set(hud, "face", face);
			GameObject noise = Child(root, "HurtNoise");
			noise.AddComponent<Image>().sprite = Art("hurt noise");
			hud.hurtNoise = noise.AddComponent<HUDEnableTimeout>();
			SceneFields.Set(hud.hurtNoise, "alwaysEnable", false);
			SceneFields.Set(hud.hurtNoise, "enableOnPositive", false);
			noise.SetActive(false);
			hud.lowHPWarning = Shown(root, "LowHPWarning", "LOW HEALTH");
			SceneFields.Set(hud.lowHPWarning, "enableCondition", HUDEnableObject.Comparison.LEQUAL);
			SceneFields.Set(hud.lowHPWarning, "enableOnValue", 50f);
			entries.Add(new HUD.HUDEntry { fieldName = "health", values = new HUDValue[] { face, hud.hurtNoise, hud.lowHPWarning } });
			hud.entries = entries.ToArray();

			hud.messageBox = Messages(root, "Messages");
			hud.largeMessageBox = Messages(root, "LargeMessages");
			SceneFields.Set(hud, "timer", Child(root, "Timer").AddComponent<Text>());
			return hud;
		}

		/// <summary>
		/// A blank placeholder sprite named for what it shows.
		/// </summary>
		private static Sprite Art(string name)
		{
			Sprite sprite = PrefabAssets.Blank(16, 16);
			sprite.name = name;
			return sprite;
		}

		private static HUDFace.FaceAnim Face(string name, int level)
		{
			return new HUDFace.FaceAnim { valueLevel = level, front = Art(name + " front"), left = Art(name + " left"), right = Art(name + " right"), shocked = Art(name + " shocked") };
		}

		private static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static HUD.HUDEntry Entry(string field, HUDValue value)
		{
			return new HUD.HUDEntry { fieldName = field, values = new[] { value } };
		}

		/// <summary>
		/// A number after its label, e.g. "health:" then "100".
		/// </summary>
		private static HUDTextValue Number(GameObject parent, string name)
		{
			Child(parent, name + " label").AddComponent<Text>().text = name + ":";
			GameObject child = Child(parent, name);
			child.AddComponent<Text>();
			HUDTextValue value = child.AddComponent<HUDTextValue>();
			SceneFields.Set(value, "compensateZeroes", 0);
			return value;
		}

		/// <summary>
		/// A text that shows while the value is at least 1.
		/// </summary>
		private static HUDEnableObject Shown(GameObject parent, string name, string caption)
		{
			GameObject child = Child(parent, name);
			child.AddComponent<Text>().text = caption;
			HUDEnableObject value = child.AddComponent<HUDEnableObject>();
			SceneFields.Set(value, "enableCondition", HUDEnableObject.Comparison.GEQUAL);
			child.SetActive(false);
			return value;
		}

		private static HUDMessages Messages(GameObject parent, string name)
		{
			GameObject child = Child(parent, name);
			HUDMessages messages = child.AddComponent<HUDMessages>();
			SceneFields.Set(messages, "messageContainer", Child(child, "Text").AddComponent<Text>());
			child.SetActive(false);
			return messages;
		}
	}
}
