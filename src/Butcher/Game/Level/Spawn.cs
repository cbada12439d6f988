/*
 * Holds a spawn point's identity, its default settings and the settings it exposes, which are the
 * fields and properties marked with SpawnerAttribute on every component of its GameObject.
 * MapMembers builds a name-to-member map once per instance and caches it in the static
 * membersCache. GetExposedMembers does the work behind that map: it reloads the static prefix
 * table from this instance's prefixes and collects members component by component. Name clashes
 * between components are resolved through those prefixes, and old names are recorded in
 * oldNamedSettings. It then trims defaultSettings down to names that still exist. DefaultSettings
 * stores its dictionary for Unity through two parallel arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Game.SpawnEffects;

namespace Butcher.Game.Level
{
	public class Spawn : MonoBehaviour
	{		
		/// <summary>
		/// Pairs a component type name with the prefix used to rename that component's members when
		/// their names clash with another component's.
		/// </summary>
		[Serializable]
		public struct PrefixSetting
		{
			public string componentName;
			public string prefix;
		}
		
		/// <summary>
		/// Shared by all Spawn instances, it holds only the prefixes of whichever instance last ran
		/// UpdatePrefixes.
		/// </summary>
		private static Dictionary<string, string> prefixesCache = new Dictionary<string, string>();
		/// <summary>
		/// Keyed by Spawn instance. Once an instance has an entry, MapMembers returns it without
		/// rescanning, so components added afterwards are not picked up.
		/// </summary>
		private static Dictionary<Spawn, Dictionary<string, UnityShared.Common.ISettableMemberInfo>> membersCache = new Dictionary<Spawn, Dictionary<string, UnityShared.Common.ISettableMemberInfo>>();
		
		public string spawnCategory = "objects";
		/// <summary>
		/// This Spawn is itself a component of the GameObject, so SpawnDelay is gathered as an
		/// exposed setting with a default of 0.5.
		/// </summary>
		[Spawner(0.5f)]
		public float SpawnDelay;
		
		public string guid = String.Empty;
		public bool defaultStatic = true;
		[HideInInspector]
		public bool canSpawn = true;
		
		[SerializeField]
		public bool destroyOnHardcore;
		
		/// <summary>
		/// Unity does not serialize Dictionary, so the contents are copied into the keys and values
		/// arrays and rebuilt from them.
		/// </summary>
		[Serializable]
		public class DefaultSettings : ISerializationCallbackReceiver
		{
			public Dictionary<string, string> dictionary = new Dictionary<string, string>();
			
			public DefaultSettings()
			{
				
			}

			public string this[string key]
			{
				get
				{
					// Throws KeyNotFoundException for an absent key, so callers check ContainsKey
					// first, as GetExposedMembers does.
					return this.dictionary[key];
				}
				set
				{
					this.dictionary[key] = value;
				}
			}
			
			public bool ContainsKey (string key)
			{
				return this.dictionary.ContainsKey(key);
			}
			
			public void Remove (string key)
			{
				this.dictionary.Remove(key);
			}
			
			#region Serialization
			
			[SerializeField]
			private string[] keys;
			[SerializeField]
			private string[] values;
			
			public void OnBeforeSerialize()
			{
				// Both arrays are filled in the same enumeration order, so index i pairs keys[i]
				// with values[i]; for example {a:1, b:2} becomes [a, b] and [1, 2].
				this.keys = new string[this.dictionary.Count];
				this.values = new string[this.dictionary.Count];
				
				int index = 0;
				
				foreach (KeyValuePair<string, string> kvp in this.dictionary)
				{
					this.keys[index] = kvp.Key;
					this.values[index] = kvp.Value;
					++index;
				}
			}
			
			public void OnAfterDeserialize()
			{
				// Clearing first means a deserialize replaces the entries instead of merging into
				// them.
				this.dictionary.Clear();
				
				// Missing arrays leave the dictionary empty.
				if (this.keys == null || this.values == null)
				{
					return;
				}
				
				if (this.keys.Length != this.values.Length)
				{
					throw new Exception("Error, non-serializable object in dictionary.");
				}
				
				for (int i = 0; i < this.keys.Length; ++i)
				{
					// Add throws if keys holds the same key twice.
					this.dictionary.Add(this.keys[i], this.values[i]);
				}
				
				// The arrays are only needed during serialization, and OnBeforeSerialize recreates
				// them.
				this.keys = null;
				this.values = null;
			}
			
			#endregion
		}
		
		[SerializeField]
		public DefaultSettings defaultSettings;
		[SerializeField]
		private PrefixSetting[] prefixes = new PrefixSetting[0];
		/// <summary>
		/// Maps an old member name to its current name. It is filled from SpawnerOldName attributes
		/// and, being a Dictionary, is not serialized by Unity.
		/// </summary>
		public Dictionary<string, string> oldNamedSettings = new Dictionary<string, string>();
		
		public SpawnEffect spawnEffect;
		
		[ExecuteInEditMode]
		private void Awake()
		{
			// Replaces the referenced effect with an inactive copy parented under this spawn.
			if (this.spawnEffect != null)
			{
				this.spawnEffect = Instantiate(this.spawnEffect);
				this.spawnEffect.gameObject.SetActive(false);
				this.spawnEffect.transform.parent = this.transform;
			}
		}
		
		private void UpdatePrefixes()
		{
			prefixesCache.Clear();
			
			for (int i = 0; i < this.prefixes.Length; ++i)
			{
				PrefixSetting setting = this.prefixes[i];
				// Add throws if two entries share a componentName.
				prefixesCache.Add(setting.componentName, setting.prefix);
			}
		}
		
		[ExecuteInEditMode]
        [ContextMenu("Regenerate GUID")]
        public void GenerateGUID()
		{
			// Counts guids that matched another Spawn. After two collisions the next pass throws
			// instead of trying again.
			Int32 attempts = 0;
			
			while (true)
			{
				if (attempts > 1)
				{
					throw new Exception("Something is wrong with the Universe.");
				}
				
				this.guid = Guid.NewGuid().ToString();
				
				// An empty path loads every Spawn found in any Resources folder, and only those
				// are compared.
				Spawn[] spawns = Resources.LoadAll<Spawn>(String.Empty);
				bool collided = false;
				
				for (Int32 i = 0; i < spawns.Length; ++i)
                {
                    // Skips this object itself when it is among the loaded assets.
                    if (this != spawns[i] && spawns[i].guid == this.guid)
                    {
						++attempts;
						collided = true;
                        break;
                    }
                }
				
				if (!collided)
				{
					break;
				}
			}
        }
		
		public Dictionary<string, UnityShared.Common.ISettableMemberInfo> MapMembers()
		{
			Dictionary<string, UnityShared.Common.ISettableMemberInfo> map;
			
			if (membersCache.TryGetValue(this, out map))
			{
				return map;
			}
			
			UnityShared.Common.ISettableMemberInfo[] mappedMembers = this.GetExposedMembers();
			
			map = new Dictionary<string, UnityShared.Common.ISettableMemberInfo>();
			
			for(int mappedIndex = 0; mappedIndex < mappedMembers.Length; mappedIndex++)
			{
				UnityShared.Common.ISettableMemberInfo member = mappedMembers[mappedIndex];
				// Names are expected to be unique after ResolveDuplicates; if two still match, the
				// later member overwrites the earlier.
				map[member.Name] = member;
			}
			
			membersCache.Add(this, map);
			
			return map;
		}
		
		public UnityShared.Common.ISettableMemberInfo[] GetExposedMembers()
		{
			// Must run first because ResolveDuplicates reads the static prefix table.
			this.UpdatePrefixes();
			
			Component[] components = base.GetComponents<Component>();
			
			var spawnProperties = new List<UnityShared.Common.ISettableMemberInfo>();
			// Tracks the current owner of each name across components so that a later component's
			// clash can be detected.
			var exists = new Dictionary<string, UnityShared.Common.ISettableMemberInfo>();
			
			for(int i = 0; i < components.Length; ++i)
			{
				this.GetMembersInComponent(components[i], exists, spawnProperties);
			}
			
			//Cull out any default settings not corresponing to an existing spawnproperty
			DefaultSettings newDefaults = new DefaultSettings();
			
			// For example, with defaults {SpawnDelay, width, oldKey} and exposed members
			// SpawnDelay and width, oldKey is dropped and the other two values are kept.
			for(int i = 0; i < spawnProperties.Count; i++)
			{
				string propertyName = spawnProperties[i].Name;

				if (this.defaultSettings.ContainsKey(propertyName))
				{
					newDefaults[propertyName] = this.defaultSettings[propertyName];
				}
			}
			
			this.defaultSettings = newDefaults;
			
			return spawnProperties.ToArray();
		}
		
		private void GetMembersInComponent(Component comp, Dictionary<string, UnityShared.Common.ISettableMemberInfo> exists, List<UnityShared.Common.ISettableMemberInfo> spawnProperties)
		{
			UnityShared.Common.ISettableMemberInfo[] members = UnityShared.Common.Utils.GetSettableMembersWithAttribute(comp, typeof(SpawnerAttribute));

			for(int j = 0; j < members.Length; ++j)
			{
				var member = members[j];
				
				SpawnerOldNameAttribute[] oldNames = member.GetAttributes<SpawnerOldNameAttribute>();
				
				// The member clashes with one from an earlier component; either side may be
				// renamed.
				if (exists.ContainsKey(member.Name))
				{
					this.ResolveDuplicates(member, exists);
				}
				
				if (oldNames.Length > 0)
				{
					for (int k = 0; k < oldNames.Length; ++k)
					{
						// If several members claim the same old name, the later one wins.
						this.oldNamedSettings[oldNames[k].oldName] = member.Name;
					}
				}
				
				// Stored under the member's name after any renaming by ResolveDuplicates.
				exists[member.Name] = member;
			}
			
			spawnProperties.AddRange(members);
		}
		
		/// <summary>
		/// Each side is renamed with its component type's prefix if one exists. If neither has a
		/// prefix, or the names still match afterwards, it throws.
		/// </summary>
		private void ResolveDuplicates(UnityShared.Common.ISettableMemberInfo smi, Dictionary<string, UnityShared.Common.ISettableMemberInfo> exists)
		{
			UnityShared.Common.ISettableMemberInfo prevsmi = exists[smi.Name];
			
			string prefix;
			
			if (prefixesCache.TryGetValue(smi.ReflectedType.Name, out prefix))
			{
				smi.SetNonCollidingName(prefix);
			}

			if (prefixesCache.TryGetValue(prevsmi.ReflectedType.Name, out prefix))
			{
				// Removing and re-adding keeps exists keyed by the renamed name; Add throws if
				// that name is already taken.
				exists.Remove(prevsmi.Name);
				prevsmi.SetNonCollidingName(prefix);
				exists.Add(prevsmi.Name, prevsmi);
			}
			
			if (prevsmi.Name == smi.Name)
			{
				throw new Exception(smi.Name + " is duplicated in " + smi.ReflectedType.Name + ", please tweak prefixes.");
			}
		}
	}
}
