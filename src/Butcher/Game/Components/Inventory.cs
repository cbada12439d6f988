using System;
using UnityEngine;

namespace Butcher.Game.Components
{
	/// <summary>
	/// Counts an actor's items (ammo, keys, upgrades), indexed by InventoryItem. A count stays
	/// between 0 and the item's maximum. Items is the whole count array, indexed by the item's
	/// value, as saved with the actor's items.
	/// </summary>
	public class Inventory : MonoBehaviour
	{
		[Serializable]
		public class AmountConfig
		{
			public InventoryItem item;
			public int amount;

			public AmountConfig()
			{
			}

			public AmountConfig(InventoryItem item, int amount)
			{
				this.item = item;
				this.amount = amount;
			}
		}

		/// <summary>
		/// Counts the inventory starts with.
		/// </summary>
		[SerializeField]
		private AmountConfig[] startItems = new AmountConfig[0];

		/// <summary>
		/// Maximum counts. An item not listed here has defaultMax if it is ammo, and 1 if it is a
		/// key or an upgrade, which is either held or not.
		/// </summary>
		[SerializeField]
		private AmountConfig[] maxItems = new AmountConfig[0];

		[SerializeField]
		private int defaultMax = 999;

		private int[] items;

		private static readonly int itemSlots = GetItemSlots();

		private static int GetItemSlots()
		{
			int max = 0;
			foreach (InventoryItem item in Enum.GetValues(typeof(InventoryItem)))
			{
				max = Mathf.Max(max, (int)item);
			}
			return max + 1;
		}

		private int[] Counts
		{
			get
			{
				if (items == null)
				{
					items = GenerateDefaultItems(startItems);
				}
				return items;
			}
		}

		private void Awake()
		{
			items = GenerateDefaultItems(startItems);
		}

		public int this[InventoryItem item]
		{
			get { return Counts[(int)item]; }
			set { Counts[(int)item] = Mathf.Clamp(value, 0, GetMax(item)); }
		}

		public int GetMax(InventoryItem item)
		{
			for (int i = 0; i < maxItems.Length; i++)
			{
				if (maxItems[i].item == item)
				{
					return maxItems[i].amount;
				}
			}
			return item <= InventoryItem.CHAINSAW_BLOOD ? defaultMax : 1;
		}

		public bool IsMax(InventoryItem item)
		{
			return this[item] >= GetMax(item);
		}

		/// <summary>
		/// A copy of the counts; setting copies the given counts in (null empties the inventory).
		/// </summary>
		public int[] Items
		{
			get { return (int[])Counts.Clone(); }
			set
			{
				int[] counts = new int[itemSlots];
				if (value != null)
				{
					Array.Copy(value, counts, Mathf.Min(value.Length, counts.Length));
				}
				items = counts;
			}
		}

		/// <summary>
		/// A count array with the given amounts and 0 for every other item.
		/// </summary>
		public static int[] GenerateDefaultItems(AmountConfig[] configs)
		{
			int[] counts = new int[itemSlots];
			if (configs != null)
			{
				for (int i = 0; i < configs.Length; i++)
				{
					counts[(int)configs[i].item] = configs[i].amount;
				}
			}
			return counts;
		}

		/// <summary>
		/// The item's name as players read it, e.g. RED_KEY gives "Red key".
		/// </summary>
		public static string ItemToDisplayString(InventoryItem item)
		{
			string name = item.ToString().Replace('_', ' ').ToLowerInvariant();
			return char.ToUpperInvariant(name[0]) + name.Substring(1);
		}
	}
}
