/*
 * Places level objects from a prefab and keeps, for each spawner, the property values, alternate
 * spawn points and circuit links that go with it. A spawner either creates fresh instances on
 * demand through Spawn or SpawnNow, or, when static, holds one persistent instance that is rebuilt
 * when its prefab, flag or edited settings change. Each instance is parented to the level's
 * objects container and receives the stored settings through reflected members; it may veto
 * itself, or it may be revealed later by a timed spawn effect. Links name a target spawner by GUID
 * and the two circuit components by type name, and PerformConnections resolves them across all
 * spawners before starting broadcasts in input-count order. The nested Editor draws the in-game
 * inspector: it keeps a resolved cache of links that it writes back into the spawner's list, and
 * it delays static respawns until edits pause, while Save and Load use a sectioned binary layout
 * with one-character type tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Butcher.CameraUtils;
using Butcher.Game.Objects;
using Butcher.Game.SpawnEffects;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	/// <summary>
	/// Instances compare by GameObject name through CompareTo, so sorting a list of spawners orders
	/// them alphabetically.
	/// </summary>
	public class Spawner : MonoBehaviour, IComparable
	{
		/// <summary>
		/// The names must match a component type on each static instance, because they are resolved
		/// with GetComponent(string) when connecting.
		/// </summary>
		public class Connection
		{
			public Guid targetGuid;
			public string sourceComponent;
			public string targetComponent;
		}

		public class Editor
		{
			/// <summary>
			/// The resolved form of a Connection used while editing: the actual components, plus
			/// the receiver's selectable elements for the dropdown.
			/// </summary>
			public class ConnectionsCache
			{
				public Spawner targetSpawner;
				public CircuitElement sourceComponent;
				public CircuitElement targetComponent;
				public CircuitElement[] targetComponents;
			}

			/// <summary>
			/// Control IDs are allocated once for the whole program: 256 of them, shared between
			/// the property fields and the connection dropdowns, which take two per connection.
			/// </summary>
			private const int maxFields = 16 * 16;

			public SpawnerCustomEditor currentEditor;

			public bool editConnections;

			private static int categoryDropDownID = CommonGUI.GetNextContentID();
			private static int prefabDropDownID = CommonGUI.GetNextContentID();
			private static int[] fieldIDs = new int[maxFields];
			private static bool fieldIDInitialized = false;

			private bool canEditConnections;
			private Spawner edited;
			private CircuitElement[] circuitComponents;
			private string currentSpawnCategory = "objects";
			private List<ConnectionsCache> connections = new List<ConnectionsCache>();

			public Action onDeleteConnection;
			public Action onAddConnection;

			Coroutine respawningStatic;

			public Editor()
			{
				// The static guard makes only the first Editor allocate the ids; later instances
				// reuse them, so dropdown state keyed on them stays stable.
				if (!fieldIDInitialized)
				{
					for (int i = 0; i < fieldIDs.Length; i++)
					{
						fieldIDs[i] = CommonGUI.GetNextContentID();
					}

					fieldIDInitialized = true;
				}
			}

			public Spawner Edited
			{
				get { return edited; }
			}

			public bool IsEditingConnections
			{
				get { return editConnections; }
			}

			public bool IsEditedCircuitElement
			{
				get { return circuitComponents.Length > 0; }
			}

			/// <summary>
			/// Switching selection first writes the cache back to the previously edited spawner, so
			/// dropdown changes made since the last write are kept. Passing null also cancels a
			/// pending delayed respawn and leaves connection editing.
			/// </summary>
			public void Edit(Spawner spawner)
			{
				if (edited != null)
					UpdateConnectionsDataFromCache();

				edited = spawner;
				if (edited == null)
				{
					circuitComponents = new CircuitElement[0];

					if (respawningStatic != null)
					{
						LevelManager.Instance.StopCoroutine(respawningStatic);
						respawningStatic = null;
					}

					connections.Clear();
					editConnections = false;
					return;
				}

				// The cache is rebuilt from the new spawner's stored links before its circuit
				// components are looked up.
				UpdateConnectionsCacheFromData();
				GetCircuitComponents();
			}

			/// <summary>
			/// Must be called after Edit with a non-null spawner, since it reads edited directly.
			/// </summary>
			public void EditorOnSelect()
			{
				currentSpawnCategory = (edited.prefab != null) ? edited.prefab.spawnCategory : "objects";
			}

			public void DrawEditor(Dictionary<string, List<Spawn>> prefabs, out bool changed)
			{
				bool requireRespawn = false;
				changed = false;

				// A custom editor left open for another spawner is dropped, so it can't write into
				// the wrong settings.
				if (currentEditor != null && currentEditor.spawner != edited)
				{
					currentEditor = null;
				}

				if (currentEditor != null)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label(currentEditor.propertyName + " editor:");
					GUILayout.Space(10);
					GUILayout.EndHorizontal();
					currentEditor.DrawEditor(ref changed);

					bool back = GUILayout.Button("Back");

					// Both a change and pressing Back store the editor's data under its property
					// name and request a respawn, so leaving the editor always commits its current
					// state.
					if (changed || back)
					{
						edited.settings[currentEditor.propertyName] = currentEditor.GetData();
						changed = true;
						requireRespawn = true;
					}

					if (back)
						currentEditor = null;

					TryRespawning(changed, requireRespawn);
					return;
				}

				// Members are mapped lazily; mapping also fills default settings for any members
				// without values.
				if (edited.spawnMembers == null)
					edited.UpdateSpawnProperties();

				GUILayout.BeginHorizontal();
				GUILayout.Label("Name:", GUILayout.Width(80));
				string name = GUILayout.TextField(edited.gameObject.name);
				// GUI.changed stays set once any control has changed during this event, so the new
				// name is also compared with the current one.
				if (GUI.changed && name != edited.gameObject.name)
				{
					changed = true;
					edited.gameObject.name = name;
					requireRespawn = true;
				}

				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				CommonGUI.PushColor(Color.grey);
				GUILayout.Label("GUID: " + edited.spawnerGuid.ToString());
				CommonGUI.PopColor();
				GUILayout.EndHorizontal();

				bool editCon = false;

				// IMGUI needs the same controls in the Layout event as in the event that follows
				// it. Outside Layout the availability is computed fresh; during Layout the value
				// saved from the previous non-Layout event is reused, and the toggle is drawn only
				// when that saved value is true. Connecting needs a static spawner with a live
				// instance that has at least one visible circuit element.
				bool canConnect = (Event.current.type != EventType.Layout) ? (edited.isStatic && edited.staticSpawn != null && circuitComponents.Length > 0) : canEditConnections;

				if (canEditConnections)
				{
					CommonGUI.PushEnabled(canConnect);
					CommonGUI.PushColor(Color.green);
					editCon = GUILayout.Toggle(editConnections, "Edit connections");
					CommonGUI.PopColor();
					GUILayout.Space(15);
					CommonGUI.PopEnabled();
				}

				if (editConnections)
					DrawConnectionsMenu();
				else
					DrawRegularMenu(prefabs, 80, ref changed, ref requireRespawn);

				// The toggle result and the availability are committed only outside Layout for the
				// same reason, so a Layout pass never changes which menu is drawn.
				if (Event.current.type != EventType.Layout)
				{
					editConnections = editCon;
					canEditConnections = canConnect;
				}

				TryRespawning(changed, requireRespawn);
			}

			/// <summary>
			/// Only static spawners are respawned, and only when a change also asked for one. A
			/// plain static-flag toggle sets changed without requireRespawn, because the Static
			/// setter already respawns by itself.
			/// </summary>
			private void TryRespawning(bool changed, bool requireRespawn)
			{
				if (changed && edited.Static && requireRespawn)
				{
					DelayRespawnStatic();
				}
			}

			/// <summary>
			/// Restarting the coroutine means a burst of edits ends in a single respawn, one second
			/// after the last of them. Editor is not a MonoBehaviour, so the coroutine is hosted on
			/// the LevelManager.
			/// </summary>
			private void DelayRespawnStatic()
			{
				if (respawningStatic != null)
				{
					LevelManager.Instance.StopCoroutine(respawningStatic);
				}

				respawningStatic = LevelManager.Instance.StartCoroutine(RespawnStatic(edited));
			}

			IEnumerator RespawnStatic(Spawner spawner)
			{
				if (spawner != null)
				{
					yield return new WaitForSeconds(1);

					// The spawner is checked again after the wait; Unity's null comparison is also
					// true for a destroyed object, so a spawner deleted during that second is
					// skipped. The circuit elements are reread because the respawn replaces the
					// instance they belonged to.
					if (spawner != null)
						if (spawner.Static)
						{
							spawner.RespawnStatic();
							GetCircuitComponents();
						}
				}
			}

			/// <summary>
			/// With no static instance, the previous array is kept unchanged.
			/// </summary>
			private void GetCircuitComponents()
			{
				if (edited.staticSpawn != null)
					circuitComponents = GetCircuitElements(edited.staticSpawn);
			}

			private void DrawConnectionsMenu()
			{
				ConnectionsCache deleteConnection = null;
				// At most 128 rows are drawn, using field ids 0 to 255 (i*2 for the own type,
				// i*2+1 for the receiver type), which fits the 256 allocated ids.
				int count = Mathf.Min(128, connections.Count);
				for (int i = 0; i < count; i++)
				{
					var connection = connections[i];
					CommonGUI.PushColor(Color.green);
					GUILayout.Label("<b>Receiver: </b>" + connections[i].targetSpawner.name);
					CommonGUI.PopColor();

					GUILayout.BeginHorizontal();

					GUILayout.BeginVertical();
					GUILayout.Label("Own type:");
					connection.sourceComponent = CommonGUI.DropDown<CircuitElement>(fieldIDs[i * 2], circuitComponents, connection.sourceComponent);
					GUILayout.EndVertical();

					GUILayout.BeginVertical();
					GUILayout.Label("Receiver type:");
					connection.targetComponent = CommonGUI.DropDown<CircuitElement>(fieldIDs[i * 2 + 1], connection.targetComponents, connection.targetComponent);
					GUILayout.EndVertical();

					GUILayout.EndHorizontal();

					if (GUILayout.Button("Delete"))
						deleteConnection = connection;

					GUILayout.Space(15);
				}

				// Deletion waits until after the loop so the list isn't modified while it is being
				// drawn; the data list is then rebuilt from the remaining cache.
				if (deleteConnection != null)
				{
					if (onDeleteConnection != null)
					{
						onDeleteConnection();
					}

					connections.Remove(deleteConnection);

					UpdateConnectionsDataFromCache();
				}
			}

			/// <summary>
			/// Returns false for a null or self target, when the edited instance has no visible
			/// circuit elements, or when a link to that target already exists. It throws when the
			/// target has no static instance or no circuit element at all. New links default to the
			/// first element on each side.
			/// </summary>
			public bool AddNewConnection(Spawner target)
			{
				if (target == null || circuitComponents.Length == 0 || target == edited)
					return false;

				if (!target.isStatic || target.staticSpawn == null)
					throw new Exception("Target spawn is not static.");

				CircuitElement[] targetElements = target.staticSpawn.GetComponents<CircuitElement>();

				if (targetElements.Length == 0)
					throw new Exception("Target spawn is not a circuit element.");

				Connection c = edited.connections.Find((connection) => connection.targetGuid == target.spawnerGuid);

				if (c != null)
					return false;

				if (onAddConnection != null)
				{
					onAddConnection();
				}

				connections.Add(new ConnectionsCache
				{
					targetSpawner = target,
					targetComponents = targetElements,
					targetComponent = targetElements[0],
					sourceComponent = circuitComponents[0]
				});

				UpdateConnectionsDataFromCache();
				return true;
			}

			public bool RemoveConnection(Spawner target)
			{
				if (edited == null || target == null)
					return false;

				// The edited spawner's own link is tried first. Because of the short-circuit, a
				// link stored on the target pointing back is removed only when no forward link was
				// found. Only the forward case changes the edited spawner's data, so only then is
				// the cache rebuilt.
				bool removedForward = Disconnect(edited, target);

				if (removedForward)
					UpdateConnectionsCacheFromData();

				bool removedBackward = removedForward || Disconnect(target, edited);

				if (removedBackward && onDeleteConnection != null)
				{
					onDeleteConnection();
				}

				return removedBackward;
			}

			private bool Disconnect(Spawner source, Spawner target)
			{
				// Only the first matching link is removed.
				Connection c = source.connections.Find((connection) => connection.targetGuid == target.spawnerGuid);
				if (c != null)
				{
					source.connections.Remove(c);
					return true;
				}

				return false;
			}

			private void DrawRegularMenu(Dictionary<string, List<Spawn>> prefabs, int labelWidth, ref bool changed, ref bool requireRespawn)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("Category:", GUILayout.Width(labelWidth));
				currentSpawnCategory = CommonGUI.DropDown(categoryDropDownID, prefabs.Keys, currentSpawnCategory);
				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				GUILayout.Label("Prefab:", GUILayout.Width(labelWidth));
				// When the chosen category is not in the prefab table, the prefab dropdown is
				// skipped and the current prefab stays selected.
				Spawn selectedPrefab = edited.Prefab;
				if (prefabs.ContainsKey(currentSpawnCategory))
					selectedPrefab = CommonGUI.DropDown<Spawn>(prefabDropDownID, prefabs[currentSpawnCategory], edited.Prefab, ConvertPrefabToString);
				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				bool requestStatic = GUILayout.Toggle(edited.Static, "static");
				if (GUI.changed && requestStatic != edited.Static)
				{
					changed = true;

					edited.Static = requestStatic;
				}

				GUILayout.EndHorizontal();

				GUILayout.Space(20);
				if (edited.spawnMembers != null)
				{
					// The index is advanced before use, including for obsolete members that are
					// skipped. Properties therefore use ids from 1 upward, and at most 255 members
					// are considered; for example, the third member uses fieldIDs[3] whether or
					// not the earlier ones were shown.
					int fieldIDIndex = 0;
					foreach (ISettableMemberInfo prop in edited.spawnMembers.Values)
					{
						fieldIDIndex++;
						if (fieldIDIndex >= fieldIDs.Length)
							break;

						ObsoleteAttribute obsoleteAttr = prop.GetAttribute<ObsoleteAttribute>();

						if (obsoleteAttr != null)
							continue;

						ReadOnlyAttribute readOnly = prop.GetAttribute<ReadOnlyAttribute>();

						GUILayout.BeginHorizontal();
						GUILayout.Label(prop.Name, GUILayout.Width(labelWidth));

						if (readOnly != null)
						{
							// Read-only members show the stored value as text, which expects the
							// setting to exist already.
							GUILayout.Label(edited.settings[prop.Name].ToString());
						}
						else
						{
							DrawProperty(fieldIDs[fieldIDIndex], prop, ref changed, ref requireRespawn);
						}

						GUILayout.EndHorizontal();
					}
				}

				// Other changes.
				if (GUI.changed && selectedPrefab != edited.Prefab)
				{
					changed = true;

					// Links are dropped before the prefab changes because they name components of
					// the old prefab's instance. The Prefab setter then clears the settings and
					// respawns a static spawner, and only after that is the new prefab's default
					// static flag applied.
					connections.Clear();
					UpdateConnectionsDataFromCache();

					edited.Prefab = selectedPrefab;
					edited.Static = selectedPrefab.defaultStatic;
				}
			}

			/// <summary>
			/// Links are skipped when the target spawner is missing or not static, or when the
			/// source or target component isn't found on the static instances. Since the data list
			/// is later rebuilt from this cache, such links are not written back.
			/// </summary>
			private void UpdateConnectionsCacheFromData()
			{
				connections.Clear();
				for (int i = 0; i < edited.connections.Count; i++)
				{
					Connection c = edited.connections[i];
					Spawner target = LevelManager.Instance.FindSpawnerByGuid(c.targetGuid);
					Component sourceComponent = (edited.staticSpawn != null) ? edited.staticSpawn.GetComponent(c.sourceComponent) : null;
					if (target == null || !target.isStatic || target.staticSpawn == null || sourceComponent == null)
						continue;

					Component targetComponent = target.staticSpawn.GetComponent(c.targetComponent);
					if (targetComponent == null)
						continue;

					var cache = new ConnectionsCache
					{
						targetSpawner = target,
						sourceComponent = sourceComponent as CircuitElement,
						targetComponent = targetComponent as CircuitElement,
						targetComponents = GetCircuitElements(target.staticSpawn),
					};

					connections.Add(cache);
				}
			}

			/// <summary>
			/// Elements flagged IgnoreInEditor are left out, so they can't be chosen as link ends
			/// in the dropdowns.
			/// </summary>
			CircuitElement[] GetCircuitElements(Spawn src)
			{
				CircuitElement[] allElements = src.GetComponents<CircuitElement>();
				List<CircuitElement> visibleElements = new List<CircuitElement>();
				for (int i = 0; i < allElements.Length; i++)
				{
					if (!allElements[i].IgnoreInEditor)
					{
						visibleElements.Add(allElements[i]);
					}
				}

				return visibleElements.ToArray();
			}

			/// <summary>
			/// Components are stored by their runtime type name, the same string that
			/// GetComponent(string) resolves later in Connect.
			/// </summary>
			private void UpdateConnectionsDataFromCache()
			{
				edited.connections.Clear();
				for (int i = 0; i < connections.Count; i++)
				{
					ConnectionsCache c = connections[i];

					Connection newConnection = new Connection
					{
						sourceComponent = c.sourceComponent.GetType().Name,
						targetComponent = c.targetComponent.GetType().Name,
						targetGuid = c.targetSpawner.spawnerGuid
					};

					edited.connections.Add(newConnection);
				}
			}

			private string ConvertPrefabToString(object obj)
			{
				return (obj as Spawn).gameObject.name;
			}

			private void DrawProperty(int id, ISettableMemberInfo prop, ref bool changed, ref bool requireRespawn)
			{
				// A member with no stored value first gets its type's default, so the field below
				// always has something to show.
				if (!edited.settings.ContainsKey(prop.Name))
				{
					// fill out the settings with default values!
					edited.settings[prop.Name] = Utils.GetDefault(prop.MemberType);
				}

				SpawnerCustomEditorAttribute customEditor = prop.GetAttribute<SpawnerCustomEditorAttribute>();

				// Members with a custom editor show only an Edit button; that editor then replaces
				// the whole inspector until Back is pressed.
				if (customEditor != null)
				{
					if (GUILayout.Button("Edit"))
						EnterCustomEditor(prop, customEditor);

					return;
				}

				SpawnerFileDropDownAttribute dropDownAttr = prop.GetAttribute<SpawnerFileDropDownAttribute>();

				object result = null;

				try
				{
					if (dropDownAttr != null)
					{
						var files = GetDropDownFiles(dropDownAttr);

						// When the directory listing is null, nothing is drawn and result stays
						// null, which the commit check below ignores.
						if (files != null)
							result = CommonGUI.DropDown(id, files, (string)edited.settings[prop.Name]);
					}
					else
					{
						result = CommonGUI.AutoField(prop.MemberType, edited.settings[prop.Name], id);
					}
				}
				catch (Exception e)
				{
					// Rethrown with the member's name, its declared type and the stored value's
					// type, so a mismatch between a saved value and its member is easy to locate.
					throw new Exception(
						"Exception thrown by " + prop.Name + " (type: " + prop.MemberType.Name +
						", setting value type: " + edited.settings[prop.Name].GetType().Name + "): " + e.Message, e);
				}

				// Commits only when the control changed and returned a value that differs by
				// Equals; for example, retyping the same number doesn't trigger a respawn.
				if (GUI.changed && result != null && !edited.settings[prop.Name].Equals(result))
				{
					edited.settings[prop.Name] = result;
					changed = true;
					requireRespawn = true;
				}
			}

			private void EnterCustomEditor(ISettableMemberInfo prop, SpawnerCustomEditorAttribute customEditor)
			{
				// The attribute supplies the editor's type, which is created through its
				// parameterless constructor and then seeded with the current setting.
				currentEditor = Activator.CreateInstance(customEditor.editor) as SpawnerCustomEditor;
				currentEditor.spawner = this.edited;
				currentEditor.propertyName = prop.Name;
				currentEditor.property = prop;
				currentEditor.SetData(edited.settings[prop.Name]);
			}

			private List<string> GetDropDownFiles(SpawnerFileDropDownAttribute dropDownAttr)
			{
				return Utils.GetAssetsInDirectory(dropDownAttr.directory, dropDownAttr.type);
			}
		}

		/// <summary>
		/// Maps property names to values applied to members of each spawned instance. Values are
		/// stored boxed and converted to the member type at spawn time.
		/// </summary>
		private Dictionary<string, object> settings = new Dictionary<string, object>();

		public List<Vector2> alternateSpawnPoints = new List<Vector2>();

		[SerializeField]
		private Spawn prefab;

		private bool isStatic = false;

		/// <summary>
		/// The one persistent instance of a static spawner; it lives in the objects container, not
		/// under the spawner.
		/// </summary>
		private Spawn staticSpawn;

		/// <summary>
		/// A lazily built map of the prefab's settable members by name. Null means it must be
		/// rebuilt, which the Prefab setter and Load force.
		/// </summary>
		private Dictionary<string, ISettableMemberInfo> spawnMembers;

		[NonSerialized]
		public Guid spawnerGuid;

		/// <summary>
		/// Not handled by Unity serialization; persisted through Save and Load instead.
		/// </summary>
		[NonSerialized]
		private List<Connection> connections = new List<Connection>();

		public Spawn Prefab
		{
			get { return prefab; }
			set
			{
				// Changing the prefab discards all settings. In editor mode it also removes every
				// link, on any spawner, that targets this one, since those links name components
				// of the old instance. The inner loop repeats FindIndex until no match is left, so
				// several links from the same spawner are all removed.
				if (prefab != value)
				{
					prefab = value;
					spawnMembers = null;
					settings.Clear();

					if (Butcher.InGameEditor.EditorManager.Instance.IsEditorMode)
					{
						var list = LevelManager.Instance.SpawnerList;
						for (int i = 0; i < list.Count; i++)
						{
							var spawner = list[i];
							int index = 0;
							while ((index = spawner.connections.FindIndex((c) => c.targetGuid == this.spawnerGuid)) >= 0)
							{
								spawner.connections.RemoveAt(index);
							}
						}
					}

					if (isStatic)
						RespawnStatic();
				}
			}
		}

		public bool Static
		{
			get { return isStatic; }

			set
			{
				// Turning the flag off destroys the persistent instance; turning it on spawns one
				// right away.
				if (isStatic != value)
				{
					isStatic = value;

					if (!isStatic)
					{
						if (staticSpawn != null)
						{
							Destroy(staticSpawn.gameObject);
							staticSpawn = null;
						}
					}
					else
					{
						RespawnStatic();
					}
				}
			}
		}

		public event Action<Spawn> onSpawn;
		public event Action onSpawnCalled;

		/// <summary>
		/// Entries are copied into the existing dictionary, so later changes to the caller's
		/// dictionary don't affect this spawner.
		/// </summary>
		public void SetSettings(Dictionary<string, object> settings)
		{
			this.settings.Clear();
			foreach (var setting in settings)
			{
				this.settings[setting.Key] = setting.Value;
			}
		}

		/// <summary>
		/// The static instance is parented to the objects container, so it would outlive the
		/// spawner without this.
		/// </summary>
		private void OnDestroy()
		{
			if (staticSpawn != null)
				Destroy(staticSpawn.gameObject);
		}

		[SerializeField]
		private GameObject editorInfo;

		public void DrawGizmo()
		{
			if (isStatic && staticSpawn != null)
				staticSpawn.SendMessage("DrawGizmo", SendMessageOptions.DontRequireReceiver);

		}

		/// <summary>
		/// Clears everything that PrepareSpawn has parented to the objects container.
		/// </summary>
		public static void RemoveAllSpawns()
		{
			Utils.DeleteAllFromContainer(LevelManager.Instance.ObjectsContainer);
		}

		/// <summary>
		/// Static spawners get a fresh instance. Every spawner also loses its event subscribers and
		/// its running coroutines, which cancels any DelayedSpawn still revealing an instance.
		/// </summary>
		public static void RestartAllSpawners()
		{
			foreach (Spawner spawner in LevelManager.Instance.Spawners)
			{
				if (spawner.isStatic)
					spawner.RespawnStatic();

				spawner.ResetEvents();
				spawner.StopAllCoroutines();
			}
		}

		public static void PerformConnections()
		{
			// Connect adds each linked element to this set once. The elements are then sorted
			// ascending by input count and then by circuitPriority, and each one not yet
			// broadcasted starts its broadcast in that order; for example, an element with 0
			// inputs goes before one with 2, and two elements with 1 input are ordered by
			// priority.
			HashSet<CircuitElement> changedElements = new HashSet<CircuitElement>();
			var tmpElements = new List<CircuitElement>();
			foreach (Spawner spawner in LevelManager.Instance.Spawners)
			{
				if (spawner.staticSpawn != null)
					spawner.Connect(ref changedElements);
			}

			tmpElements.AddRange(changedElements);
			tmpElements.Sort(CompareElements);

			int index = 0;
			for (int i = 0; i < tmpElements.Count; i++)
			{
				CircuitElement element = tmpElements[i];
				if (!element.Broadcasted)
				{
					index++;
					element.InitCircuitElementBroadcast();
				}
			}
		}

		private static int CompareElements(CircuitElement a, CircuitElement b)
		{
			int val = a.InputCount.CompareTo(b.InputCount);
			if (val == 0)
			{
				val = a.circuitPriority.CompareTo(b.circuitPriority);
			}

			return val;
		}

		/// <summary>
		/// Links whose target spawner is missing or has no static instance are skipped. Both ends
		/// are found by component type name, and the passed set is filled in place.
		/// </summary>
		private void Connect(ref HashSet<CircuitElement> tmpElements)
		{
			for (int i = 0; i < connections.Count; i++)
			{
				Connection c = connections[i];
				Spawner target = LevelManager.Instance.FindSpawnerByGuid(c.targetGuid);
				if (target != null && target.staticSpawn != null)
				{
					CircuitElement targetElement1 = (CircuitElement)staticSpawn.GetComponent(c.sourceComponent);
					CircuitElement targetElement2 = (CircuitElement)target.staticSpawn.GetComponent(c.targetComponent);

					targetElement1.ConnectTo(targetElement2);
					if (!tmpElements.Contains(targetElement1))
					{
						tmpElements.Add(targetElement1);
					}

					if (!tmpElements.Contains(targetElement2))
					{
						tmpElements.Add(targetElement2);
					}
				}
			}
		}

		/// <summary>
		/// Each alternate point is offset by the negated amount; for example, an amount of (2, 0)
		/// turns (5, 5) into (3, 5).
		/// </summary>
		private void MovedBy(Vector2 amount)
		{
			for (int i = 0; i < alternateSpawnPoints.Count; i++)
			{
				alternateSpawnPoints[i] -= amount;
			}
		}

		/// <summary>
		/// Unlike RespawnStatic, this doesn't destroy an existing instance; it only creates one
		/// when the spawner is static.
		/// </summary>
		public void InitStatic()
		{
			if (isStatic)
			{
				staticSpawn = Spawn<Spawn>();
			}
		}

		public void ResetEvents()
		{
			onSpawn = null;
			onSpawnCalled = null;
		}

		public void RespawnStatic()
		{
			// Unity defers Destroy, so the old instance may still exist for the rest of the frame
			// alongside the new one.
			if (staticSpawn != null)
				Destroy(staticSpawn.gameObject);

			staticSpawn = Spawn<Spawn>();
		}

		public Spawn Spawn()
		{
			return Spawn(transform.position);
		}

		public Spawn Spawn(Vector2 position)
		{
			// Spawn runs the spawn-effect step; SpawnNow skips it.
			return ProceedSpawn(position, this.CreateSpawnEffectIfPossible);
		}

		public Spawn SpawnNow()
		{
			return SpawnNow(transform.position);
		}

		public Spawn SpawnNow(Vector2 position)
		{
			return ProceedSpawn(position, null);
		}

		/// <summary>
		/// The order matters: listeners are told first, members are mapped if needed, then the
		/// instance is built with settings applied. canSpawn is reset to true before
		/// InitCircuitElementState and PreRespawn are sent, so any receiver can veto by clearing
		/// it. The post-create action sees the veto before destruction. A vetoed instance is still
		/// returned, though scheduled for destruction, and onSpawn fires only for kept ones.
		/// </summary>
		private Spawn ProceedSpawn(Vector2 position, Action<Spawn, bool> postCreateAction)
		{
			if (onSpawnCalled != null)
			{
				onSpawnCalled();
			}

			if (spawnMembers == null)
			{
				UpdateSpawnProperties();
			}

			Spawn result = CreateSpawnInstance(position);

			// Null only when there is no prefab.
			if (result == null)
				return null;

			result.canSpawn = true;

			result.SendMessage("InitCircuitElementState", SendMessageOptions.DontRequireReceiver);
			result.SendMessage("PreRespawn", result, SendMessageOptions.DontRequireReceiver);

			bool destroy = !result.canSpawn;

			if (postCreateAction != null)
				postCreateAction.Invoke(result, destroy);

			if (destroy)
				Destroy(result.gameObject);
			else
			{
				if (onSpawn != null)
					onSpawn(result);
			}

			return result;
		}

		void CreateSpawnEffectIfPossible(Spawn spawn, bool destroy)
		{
			// Non-static spawns with an effect are hidden and revealed later by DelayedSpawn;
			// vetoed or static ones appear at once.
			if (!destroy && !isStatic && spawn.spawnEffect != null)
			{
				spawn.gameObject.SetActive(false);
				StartCoroutine(DelayedSpawn(spawn));
			}
		}

		public T Spawn<T>() where T : Component
		{
			return Spawn<T>(transform.position);
		}

		public T Spawn<T>(Vector2 position) where T : Component
		{
			// Returns null without spawning when the prefab lacks a T component.
			if (prefab == null || prefab.GetComponent<T>() == null)
				return null;

			Spawn result = (Spawn)Spawn(position);

			return result.GetComponent<T>();
		}

		public T SpawnNow<T>() where T : Component
		{
			return SpawnNow<T>(transform.position);
		}

		public T SpawnNow<T>(Vector2 position) where T : Component
		{
			if (prefab == null || prefab.GetComponent<T>() == null)
				return null;

			Spawn result = SpawnNow(position);

			return result.GetComponent<T>();
		}

		public void SetEditorMode(bool mode)
		{
			if (editorInfo != null)
			{
				editorInfo.SetActive(mode);
			}
		}

		public T GetStatic<T>() where T : Spawn
		{
			// Throws for a non-static spawner; returns null when the instance isn't a T or hasn't
			// been spawned.
			if (!isStatic)
				throw new UnityException("This spawner is not static!");

			return staticSpawn as T;
		}

		public void MoveStaticSpawner()
		{
			if (isStatic)
			{
				// Only x and y follow the spawner; the instance keeps its own depth.
				staticSpawn.transform.position = new Vector3(transform.position.x, transform.position.y, staticSpawn.transform.position.z);
				staticSpawn.SendMessage("UpdateAfterMove", SendMessageOptions.DontRequireReceiver);
			}
		}

		public void CopySettings(Spawner source)
		{
			// Fields are assigned directly rather than through the Prefab and Static setters, so
			// no links are pruned and nothing respawns until the step at the end. Alternate points
			// and links are not copied.
			name = source.name;
			prefab = source.prefab;
			isStatic = source.isStatic;
			settings.Clear();
			foreach (var v in source.settings)
			{
				settings.Add(v.Key, v.Value);
			}

			if (isStatic)
				RespawnStatic();
		}

		IEnumerator DelayedSpawn(Spawn spawn)
		{
			// The progress passed to ProcessRespawn is elapsed time over SpawnDelay, polled every
			// 0.01 s; with a 2 s delay, 0.5 s in gives 0.25. If the spawn is destroyed meanwhile,
			// the loop ends and the finish step and activation are skipped.
			float initTime = Time.time;
			SpawnEffect effect = spawn.spawnEffect;
			spawn.gameObject.SetActive(false);
			effect.StartRespawn(spawn.transform.position);

			var wait = new WaitForSeconds(0.01f);

			if (spawn.SpawnDelay > 0f)
			{
				while (spawn != null && Time.time <= initTime + spawn.SpawnDelay)
				{
					effect.ProcessRespawn(spawn.transform.position, (Time.time - initTime) / spawn.SpawnDelay);
					yield return wait;
				}
			}

			if (spawn != null)
			{
				effect.FinishRespawn(spawn.transform.position);
				spawn.gameObject.SetActive(true);
			}
		}

		public static Spawn SpawnCopy(Spawn original, Vector2 position)
		{
			// A copy keeps the original's name and is placed like any other spawn.
			return PrepareSpawn(original.name, original, position);
		}

		public Vector2 TestSpawn(Vector2 mockPlayerPos)
		{
			// Runs the alternate-point choice against a supplied player position instead of the
			// live one.
			return ChooseAlternateSpawnPoint(transform.position, mockPlayerPos);
		}

		/// <summary>
		/// A candidate farther than this from the player counts as safe.
		/// </summary>
		public const float maxAlternativeSpawnDistance = 64f;

		private Spawn CreateSpawnInstance(Vector2 position)
		{
			if (prefab == null)
				return null;

			// The point is chosen before instantiation. For each stored setting with a matching
			// member, the component declaring that member is fetched, and the value is converted
			// when its type differs; a stored int for a float member, for example, goes through
			// Convert.ChangeType. Settings with no matching member are ignored.
			position = ChoosePoint(position);

			Spawn spawn = PrepareSpawn(this.name, prefab, new Vector3(position.x, position.y, this.transform.position.z));

			foreach (var setting in settings)
			{
				if (spawnMembers.ContainsKey(setting.Key))
				{
					ISettableMemberInfo prop = spawnMembers[setting.Key];
					var component = spawn.GetComponent(prop.ReflectedType);
					var value = setting.Value;
					if (value.GetType() != prop.MemberType)
						value = Convert.ChangeType(value, prop.MemberType);

					if (prop != null)
						prop.Set(component, value);
				}
			}

			return spawn;
		}

		/// <summary>
		/// A scratch list reused by every ChooseAlternateSpawnPoint call; it is cleared first.
		/// </summary>
		private List<Vector2> positions = new List<Vector2>();

		private Vector3 ChoosePoint(Vector2 position)
		{
			// Alternate points apply only when some exist and a level with a player is running;
			// otherwise the given position is used.
			if (alternateSpawnPoints.Count > 0 && ScriptEnvironment.CurrentLevel != null)
			{
				Vector2 playerPos = ScriptEnvironment.CurrentLevel.player.platformer.position;
				return ChooseAlternateSpawnPoint(position, playerPos);
			}

			return position;
		}

		private Vector3 ChooseAlternateSpawnPoint(Vector2 position, Vector2 playerPosition)
		{
			// The candidates are the given position followed by the alternate points. Among those
			// more than 64 units from the player, the closest wins; if none is that far, the
			// farthest candidate is used. With distances 10, 70 and 100 the 70 point is chosen;
			// with 10 and 40, the 40 point. If every distance is 0, the given position is kept.
			Vector2 nearestPoint = position, closestSafeZone = Vector2.zero;

			bool foundSafePoint = false;

			positions.Clear();
			positions.Add(position);
			positions.AddRange(alternateSpawnPoints);

			float closestSafePoint = Mathf.Infinity;
			float biggestDistance = 0;

			//Also test if the spawner itself is a good point to spawn
			for (int index = 0; index < positions.Count; ++index)
			{
				Vector2 point = positions[index];
				float distance = (point - playerPosition).magnitude;

				if (distance > maxAlternativeSpawnDistance)
				{
					if (distance < closestSafePoint)
					{
						closestSafeZone = point;
						closestSafePoint = distance;
						foundSafePoint = true;
					}
				}

				if (distance > biggestDistance)
				{
					biggestDistance = distance;

					nearestPoint = point;
				}
			}

			if (foundSafePoint)
				return closestSafeZone;

			return nearestPoint;
		}

		void UpdateSpawnProperties()
		{
			// Existing settings are never overwritten. Missing ones are filled first from the
			// prefab's Base64 defaults; then each Guid member gets a new Guid, and members whose
			// SpawnerAttribute has a default get it converted to the member type.
			if (prefab == null)
				return;

			spawnMembers = prefab.MapMembers();
			Spawn.DefaultSettings defaults = prefab.defaultSettings;

			foreach (ISettableMemberInfo prop in spawnMembers.Values)
			{
				if (defaults.ContainsKey(prop.Name) && !settings.ContainsKey(prop.Name))
				{
					settings[prop.Name] = Base64ToProperty(defaults[prop.Name], prop.MemberType);
				}

				if (!settings.ContainsKey(prop.Name))
				{
					SpawnerAttribute attr = prop.GetAttribute<SpawnerAttribute>();
					if (prop.MemberType == typeof(Guid))
					{
						settings[prop.Name] = Guid.NewGuid();
					}
					else if (attr.hasDefault)
					{
						settings[prop.Name] = Convert.ChangeType(attr.defaultValue, prop.MemberType);
					}
				}
			}
		}

		private static Spawn PrepareSpawn(string name, Spawn prefab, Vector2 position)
		{
			// Depth comes from the prefab, since only x and y are passed. The instance is parented
			// to the objects container, and Respawn is sent before the caller applies settings.
			Spawn spawn = Instantiate(prefab, new Vector3(position.x, position.y, prefab.transform.position.z),
				Quaternion.identity, LevelManager.Instance.ObjectsContainer);

			spawn.name = name;
			spawn.SendMessage("Respawn", SendMessageOptions.DontRequireReceiver);
			return spawn;
		}

		public int CompareTo(object obj)
		{
			return name.CompareTo((obj as Spawner).name);
		}

		public void DrawConnections(bool selected)
		{
			if (connections.Count == 0)
				return;

			DrawConnectionList(selected, connections, Color.white);
		}

		private void DrawConnectionList(bool selected, List<Connection> connections, Color color)
		{
			// Multiplying a Color by a float scales all four channels, so unselected links are
			// drawn at half brightness and half alpha. Each link is a shaft from this spawner to
			// the target in screen space, plus a triangular arrowhead whose base lies 16 pixels
			// back from the tip and reaches 8 pixels to each side. GL.LINES takes vertices in
			// pairs, so the eight vertices form four segments.
			color *= selected ? 1f : 0.5f;

			GL.PushMatrix();
			for (int i = 0; i < connections.Count; i++)
			{
				Connection c = connections[i];
				Spawner target = LevelManager.Instance.FindSpawnerByGuid(c.targetGuid);
				if (target != null)
				{
					if (Pixelation.Instance.IsLineCulled(transform.position, target.transform.position))
						continue;

					EditorManager.Instance.lineMaterial.SetPass(0);
				
					Vector2 initPos = Pixelation.Instance.GameWorldToScreen(transform.position);
					Vector2 finalPos = Pixelation.Instance.GameWorldToScreen(target.transform.position);
					Vector2 direction = (finalPos - initPos).normalized;
					Vector2 perpendicular = new Vector2(-direction.y, direction.x) * 8f;
					direction *= 16f;

					GL.Begin(GL.LINES);
					GL.Color(color);

					GL.Vertex3(initPos.x, initPos.y, 0);
					GL.Vertex3(finalPos.x, finalPos.y, 0);

					GL.Vertex3(finalPos.x, finalPos.y, 0);
					GL.Vertex3(finalPos.x - direction.x + perpendicular.x, finalPos.y - direction.y + perpendicular.y, 0);

					GL.Vertex3(finalPos.x - direction.x + perpendicular.x, finalPos.y - direction.y + perpendicular.y, 0);
					GL.Vertex3(finalPos.x - direction.x - perpendicular.x, finalPos.y - direction.y - perpendicular.y, 0);

					GL.Vertex3(finalPos.x - direction.x - perpendicular.x, finalPos.y - direction.y - perpendicular.y, 0);
					GL.Vertex3(finalPos.x, finalPos.y, 0);
					GL.End();
				}
			}

			GL.PopMatrix();
		}

		public void Save(BinaryWriter writer)
		{
			// The layout is: prefab GUID (empty when none), name, x, y, static flag, a settings
			// count followed by name and tagged value pairs, a true marker, the alternate points,
			// another true marker, links as source type name, target type name and 16 GUID bytes,
			// then a final false. Load reads each marker and stops at a false one.
			writer.Write(prefab == null ? string.Empty : prefab.guid);
			writer.Write(gameObject.name);
			writer.Write(transform.position.x);
			writer.Write(transform.position.y);

			writer.Write(isStatic);

			writer.Write(settings.Count);
			foreach (var v in settings)
			{
				writer.Write(v.Key);
				SaveType(v.Value, writer);
			}

			writer.Write(true);

			writer.Write(alternateSpawnPoints.Count);
			for (int i = 0; i < alternateSpawnPoints.Count; i++)
			{
				Vector2 point = alternateSpawnPoints[i];
				writer.Write(point.x);
				writer.Write(point.y);
			}

			writer.Write(true);

			writer.Write(connections.Count);
			for (int i = 0; i < connections.Count; i++)
			{
				Connection c = connections[i];
				writer.Write(c.sourceComponent);
				writer.Write(c.targetComponent);
				writer.Write(c.targetGuid.ToByteArray());
			}

			writer.Write(false);
		}

		public void Load(BinaryReader reader)
		{
			string guid = reader.ReadString();

			// An unknown prefab GUID leaves prefab null and the member map empty, so settings are
			// still read but none can be matched to a member type.
			prefab = null;
			if (GameManager.GUIDToSpawn.ContainsKey(guid))
			{
				prefab = GameManager.GUIDToSpawn[guid];
			}

			gameObject.name = reader.ReadString();

			var spawners = prefab == null ? new Dictionary<string, ISettableMemberInfo>() : prefab.MapMembers();

			// Arguments are evaluated left to right, so x is read before y.
			transform.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), transform.position.z);
			isStatic = reader.ReadBoolean();

			int count = reader.ReadInt32();

			spawnMembers = null;
			settings.Clear();

			for (int i = 0; i < count; i++)
			{
				string propertyName = reader.ReadString();

				bool exists = spawners.ContainsKey(propertyName);

				ISettableMemberInfo property = null;

				// A name not found on the prefab is looked up in its rename table, and a renamed
				// value is stored under the new name.
				if (exists)
					property = spawners[propertyName];
				else if (prefab == null)
					Debug.LogError("Prefab " + gameObject.name + " is null");
				else if (prefab.oldNamedSettings == null)
					Debug.LogError("Prefab's old named settings " + prefab.name + " are null");
				else
				{
					string newName;
					if (prefab.oldNamedSettings.TryGetValue(propertyName, out newName))
					{
						propertyName = newName;
						spawners.TryGetValue(propertyName, out property);
					}
				}
					

				// The value must be read even when no member matches, to keep the stream aligned;
				// without a member type, an 'E' value comes back as its stored int.
				var propType = property != null ? property.MemberType : null;

				var value = LoadType(reader, propType);

				ObsoleteAttribute obsoleteAttr = property != null ? property.GetAttribute<ObsoleteAttribute>() : null;

				// Values for obsolete members are not kept unless a SpawnerConverterAttribute
				// converts them into the value of its named replacement property.
				if (obsoleteAttr == null)
				{
					settings[propertyName] = value;
				}
				else
				{
					SpawnerConverterAttribute converterAttr = property.GetAttribute<SpawnerConverterAttribute>();
					object converted;
					if (converterAttr != null && converterAttr.Convert(prefab.GetComponent(property.DeclaringType), value, out converted))
					{
						settings[converterAttr.newPropertyName] = converted;
					}
				}
			}

			// Fills defaults for members that the stream didn't provide.
			UpdateSpawnProperties();

			if (!reader.ReadBoolean())
				return;

			// alternate spawn points
			int pointCount = reader.ReadInt32();
			alternateSpawnPoints.Clear();
			for (int i = 0; i < pointCount; i++)
			{
				Vector2 point = new Vector2(reader.ReadSingle(), reader.ReadSingle());
				alternateSpawnPoints.Add(point);
			}

			if (!reader.ReadBoolean())
				return;

			count = reader.ReadInt32();
			connections.Clear();
			for (int i = 0; i < count; i++)
			{
				Connection c = new Connection();
				c.sourceComponent = reader.ReadString();
				c.targetComponent = reader.ReadString();
				// The byte-array Guid constructor mirrors ToByteArray in Save.
				c.targetGuid = new Guid(reader.ReadBytes(16));
				connections.Add(c);
			}

			reader.ReadBoolean();
		}

		/// <summary>
		/// Encodes one value with the same tag and payload as SaveType; Base64ToProperty reverses
		/// it, and UpdateSpawnProperties decodes prefab defaults this way.
		/// </summary>
		public static string PropertyToBase64(object value)
		{
			MemoryStream stream = new MemoryStream();
			var writer = new BinaryWriter(stream);

			SaveType(value, writer);

			// Rewinds so the whole written buffer is copied out.
			stream.Seek(0, SeekOrigin.Begin);
			byte[] buffer = new byte[stream.Length];
			stream.Read(buffer, 0, (int)stream.Length);

			return Convert.ToBase64String(buffer, Base64FormattingOptions.None);
		}

		public static object Base64ToProperty(string b64, Type propertyType)
		{
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(b64));

			BinaryReader reader = new BinaryReader(stream);

			return LoadType(reader, propertyType);
		}

		public static void SaveType(object value, BinaryWriter writer)
		{
			// Each value is written as a one-character tag followed by its payload; BinaryWriter
			// writes an ASCII char as a single byte. Enums store both their name and their int
			// value. Unknown types log a warning and write only '?', which LoadType reads back as
			// null.
			Type type = value.GetType();

			if (typeof(bool) == type)
			{
				writer.Write('b');
				writer.Write((bool)value);
			}
			else if (typeof(string) == type)
			{
				writer.Write('s');
				writer.Write((string)value);
			}
			else if (typeof(int) == type)
			{
				writer.Write('i');
				writer.Write((int)value);
			}
			else if (typeof(float) == type)
			{
				writer.Write('f');
				writer.Write((float)value);
			}
			else if (typeof(double) == type)
			{
				writer.Write('d');
				writer.Write((double)value);
			}
			else if (typeof(Color) == type)
			{
				writer.Write('c');
				Color color = (Color)value;
				writer.Write(color.r);
				writer.Write(color.g);
				writer.Write(color.b);
				writer.Write(color.a);
			}
			else if (typeof(Vector2) == type)
			{
				writer.Write('v');
				Vector2 v = (Vector2)value;
				writer.Write(v.x);
				writer.Write(v.y);
			}
			else if (typeof(Guid) == type)
			{
				writer.Write('G');
				byte[] b = ((Guid)value).ToByteArray();
				writer.Write(b);
			}
			else if (type.IsEnum)
			{
				writer.Write('E');
				writer.Write(value.ToString());
				writer.Write((int) value);
			}
			else
			{
				Debug.LogWarning("Unknown type: " + type.Name);
				writer.Write('?');
			}
		}

		public static object LoadType(BinaryReader reader, Type propType)
		{
			// Tags must match those that SaveType writes; each case reads exactly its own payload,
			// so the next value starts in the right place.
			switch (reader.ReadChar())
			{
				case '?':
					return null;
				case 'b':
					return (object)reader.ReadBoolean();
				case 's':
					return (object)reader.ReadString();
				case 'f':
					return (object)reader.ReadSingle();
				case 'd':
					return (object)reader.ReadDouble();
				case 'i':
					return (object)reader.ReadInt32();
				case 'c':
					return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case 'v':
					return new Vector2(reader.ReadSingle(), reader.ReadSingle());
				case 'e':
					return Enum.Parse(propType, reader.ReadString());
				case 'G':
					return new Guid(reader.ReadBytes(16));
				case 'E':
					// The name is tried first. Enum.Parse throws before the int is read, so the
					// int is consumed exactly once on either path. If the name no longer parses,
					// the stored int is converted; if that fails too, as with no member type, the
					// first declared value is tried, and the raw int is returned last.
					string enumName = reader.ReadString();

					try
					{
						object enumValue = Enum.Parse(propType, enumName);

						reader.ReadInt32();

						return enumValue;
					}
					catch (Exception)
					{
						int legacyEnumValue = reader.ReadInt32();
						try
						{
							return Enum.ToObject(propType, legacyEnumValue);
						}
						catch (Exception)
						{
							try
							{
								// Pick the first member
								return Enum.GetValues(propType).GetValue(0);
							}
							catch (Exception)
							{
							}
							return legacyEnumValue;
						}
					}
				default:
					Debug.LogWarning("Unknown type: " + propType.Name);
					return null;
			}
		}
	}
}
