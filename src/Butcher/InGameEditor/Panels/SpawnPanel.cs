/*
 * Editor panel for placing, moving, cloning and deleting level spawners, and for editing their
 * alternate spawn points and circuit connections. A static Spawner.Editor holds the selected
 * spawner and any open sub-editor. Each frame, Update turns the held modifier keys into an edit
 * mode. HandleMouseEvents then runs that mode's action on the spawner that ProbeSpawnPoint finds
 * under the cursor. DoEditorWorkspace draws markers for the filtered spawner list, which
 * ApplyFilter rebuilds from LevelManager. Most edits save an undo step at once; changes made in
 * the inspector wait in a two-second coroutine.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityShared.Common;

using Butcher.Game.Level;

using Butcher.CameraUtils;

using System.Collections;

using System;

using System.Text.RegularExpressions;

using Butcher;

namespace Butcher.InGameEditor.Panels
{
	public class SpawnPanel : EditorPanel
	{
		/// <summary>
		/// Update picks the mode from the modifier keys. CONNECT and DISCONNECT are chosen only
		/// while the editor is editing connections.
		/// </summary>
		public enum SpawnEditMode
		{
			MOVE,
			CREATE_OR_CLONE,
			REMOVE,
			CONNECT,
			DISCONNECT
		}

		/// <summary>
		/// Draw cache kept for each listed spawner. staticSpawn and isCircuit are filled lazily in
		/// SpawnEditWorkspace and cleared again when the spawner is no longer static.
		/// </summary>
		public class SpawnerDisplay
		{
			public Spawner spawner;
			public Spawn staticSpawn;
			public bool isCircuit;
		}

		/// <summary>
		/// Index into the edited spawner's alternateSpawnPoints, or -1 when the spawner itself is
		/// the target. It is static, so all panel instances share it. ProbeSpawnPoint sets it;
		/// adding, removing and leaving alternate-point mode reset it to -1.
		/// </summary>
		private static int alternatePointSelected = -1;
		private bool alternateSpawnPointsEdit;
		public bool showAllGizmos;
		private Spawn[] prefabs;
		/// <summary>
		/// Spawn prefabs keyed by their spawnCategory, built in Awake and passed to the inspector.
		/// </summary>
		private Dictionary <string, List <Spawn>> spawnCategories;
		/// <summary>
		/// Static and shared by all instances; an empty string lists every spawner.
		/// </summary>
		private static string filter = string.Empty;
		public bool showLabels = true;
		public bool showMarkers = true;
		public bool showAllConnections = true;
		private List <SpawnerDisplay> filteredSpawners = new List <SpawnerDisplay> ();
		public int grid = 4;
		/// <summary>
		/// Static, but each Awake replaces it. OnEnable relies on Awake having already run.
		/// </summary>
		private static Spawner.Editor spawnerEditor = null;
		/// <summary>
		/// Name given to new spawners. Update keeps it equal to the selected spawner's name, so a
		/// new spawner inherits that name.
		/// </summary>
		private string lastName = "New spawner";
		/// <summary>
		/// Pending delayed undo save. An immediate SaveUndo stops it, and each new inspector change
		/// replaces it.
		/// </summary>
		private Coroutine undoSaveCoroutine;
		private SpawnEditMode mode = SpawnEditMode.MOVE;
		/// <summary>
		/// Unsnapped world position that builds up during a drag. Snapping the running total
		/// instead of each delta keeps small moves from being lost to Floor: four deltas of 0.3
		/// give 1.2, which floors to 1.
		/// </summary>
		private Vector2 dragAmount = Vector2.zero;
		/// <summary>
		/// Marker animation started by a middle click; DoEditorWorkspace advances it.
		/// </summary>
		private IEnumerator testSpawn;

		public SpawnPanel ()
		{
		}

		public override string ToString ()
		{
			return "Spawn";
		}

		void OnEnable ()
		{
			// Clears the selection and any open sub-editor. ApplyFilter then limits per-spawner
			// editor mode to the spawners that match the filter.
			spawnerEditor.Edit (null);
			spawnerEditor.currentEditor = null;
			LevelManager.Instance.SetSpawnersEditMode (true);
			ApplyFilter ();
		}

		void OnUndoLoad ()
		{
			ApplyFilter ();
		}

		void OnDestroy ()
		{
			LevelManager.Instance.SetSpawnersEditMode (false);
		}

		void OnDisable ()
		{
			LevelManager.Instance.SetSpawnersEditMode (false);
		}

		protected override void DoEditorWorkspace ()
		{
			// The spawn test's markers are drawn in the GUI pass, one step each repaint.
			if (testSpawn != null && Event.current.type == EventType.Repaint && !testSpawn.MoveNext ())
			{
				testSpawn = null;
			}
			// An open sub-editor takes over the workspace. Otherwise, alternate-point mode draws
			// only the edited spawner.
			if (spawnerEditor.currentEditor != null)
			{
				spawnerEditor.currentEditor.DrawGizmos ();
			}
			else
			if (alternateSpawnPointsEdit)
			{
				AlternateSpawnPointsWorkspace ();
			}
			else
			{
				SpawnEditWorkspace ();
			}
		}

		void OnAddConnection ()
		{
			SaveUndo ("Added connection");
		}

		void OnDeleteConnection ()
		{
			SaveUndo ("Deleted connection");
		}

		/// <summary>
		/// Draws the edited spawner and a translucent green box 128 × Pixelation's Scale across,
		/// centred on it. An entity icon marks each alternate point that is not culled.
		/// </summary>
		private void AlternateSpawnPointsWorkspace ()
		{
			if (spawnerEditor.Edited != null)
			{
				DrawSpawner (spawnerEditor.Edited, spawnerEditor.IsEditedCircuitElement);

				Color origColor = GUI.color;
				GUI.color = new Color (0.0f, 1.0f, 0.0f, 0.25f);

				Vector2 drawPos = Pixelation.Instance.GameWorldToScreen (spawnerEditor.Edited.transform.position);

				Vector2 size = 64.0f * Vector2.one * 2.0f * Pixelation.Instance.Scale;
				GUI.Box (new Rect (drawPos - size * 0.5f, size), string.Empty);
				GUI.color = Color.green;

				for (int i = 0; i < spawnerEditor.Edited.alternateSpawnPoints.Count; ++i)
				{
					if (Pixelation.Instance.IsPointCulled (spawnerEditor.Edited.alternateSpawnPoints [i]))
					{
						continue;
					}

					Vector2 pos = Pixelation.Instance.GameWorldToScreen (spawnerEditor.Edited.alternateSpawnPoints [i]);
					CommonGUI.DrawTexture (pos, EditorManager.Instance.entityIcon);
				}
					
				GUI.color = origColor;
			}
		}

		/// <summary>
		/// Refreshes each display's static-spawn cache before drawing it; null entries are skipped.
		/// </summary>
		void SpawnEditWorkspace ()
		{			
			for (int i = 0; i < filteredSpawners.Count; ++i)
			{
				SpawnerDisplay display = filteredSpawners [i];
				Spawner spawner = display.spawner;

				if (spawner == null)
				{
					continue;
				}

				// GetStatic is queried only until it returns a Spawn, so the circuit-component
				// check runs once per static spawner instead of on every repaint.
				if (spawner.Static && display.staticSpawn == null)
				{
					if (spawner.GetStatic <Spawn> () != null)
					{
						display.staticSpawn = spawner.GetStatic <Spawn> ();
						display.isCircuit = display.staticSpawn.GetComponent <Butcher.Game.Objects.CircuitElement> () != null;
					}
				}

				if (!spawner.Static)
				{
					if (display.staticSpawn != null)
					{
						display.staticSpawn = null;
						display.isCircuit = false;
					}
				}

				DrawSpawner (display.spawner, display.isCircuit);
			}
		}

		/// <summary>
		/// The gizmo and connections are drawn even when the spawner's own position is culled; only
		/// the label and marker are skipped.
		/// </summary>
		private void DrawSpawner (Spawner spawner, bool circuit)
		{
			Vector2 drawPos = Pixelation.Instance.GameWorldToScreen (spawner.transform.position);

			bool isEdited = spawnerEditor.Edited == spawner;

			if (isEdited || showAllGizmos)
			{
				spawner.DrawGizmo ();
			}

			if (isEdited || showAllConnections)
			{
				spawner.DrawConnections (isEdited);
			}

			if (Pixelation.Instance.IsPointCulled (spawner.transform.position))
			{
				return;
			}

			Color orig = GUI.color;
			Color tempColor = orig;

			// Yellow marks a spawner that has alternate points. GenerateSelected then tints the
			// selected one, starting from whichever color it already has.
			if (spawner.alternateSpawnPoints.Count > 0)
			{
				tempColor = Color.yellow;
			}

			if (spawnerEditor.Edited == spawner)
			{
				tempColor = CommonGUI.GenerateSelected (tempColor);
			}

			GUI.color = tempColor;

			// Alternate-point mode forces the label and marker on, whatever the toggles say.
			if (showLabels || alternateSpawnPointsEdit)
			{
				GUI.Label (new Rect (drawPos.x, drawPos.y, 180, 30), spawner.name);
			}

			if (showMarkers || alternateSpawnPointsEdit)
			{
				if (circuit)
				{
					CommonGUI.DrawTexture (drawPos, EditorManager.Instance.circuitElementIcon);
				}
				else
				{
					CommonGUI.DrawTexture (drawPos, EditorManager.Instance.entityIcon);
				}
			}
				
			GUI.color = orig;
		}

		protected override void DoEditorWindow ()
		{
			// With a sub-editor open, only the inspector is shown. Otherwise the window shows the
			// mode help, the alternate-point toggle, the grid slider, and either the test hint or
			// the spawner menu.
			if (spawnerEditor.Edited != null && spawnerEditor.currentEditor != null)
			{
				DrawSpawner ();
			}
			else
			{
				GUILayout.Label ("Mode: " + mode.ToString ());

				if (mode == SpawnEditMode.CONNECT)
				{
					GUILayout.Label ("Click on circuit spawner to connect.");
				}
				else
				if (mode == SpawnEditMode.DISCONNECT)
				{
					GUILayout.Label ("Click on circuit spawner to disconnect.");
				}
				else
				{
					if (spawnerEditor.IsEditingConnections)
					{
						GUILayout.Label ("CTRL - Connect circuit elements");
						GUILayout.Label ("ALT - Delete connection");
					}
					else
					{
						GUILayout.Label ("CTRL - Create/clone spawn point");
						GUILayout.Label ("ALT - Delete spawn point");
					}

					// The toggle is disabled without a selection or while editing connections. The
					// && on the next line also forces it off when nothing is selected.
					GUI.enabled = spawnerEditor.Edited != null && !spawnerEditor.IsEditingConnections;

					alternateSpawnPointsEdit = GUILayout.Toggle (alternateSpawnPointsEdit, "edit alternate spawn points (SHIFT)") && spawnerEditor.Edited != null;

					GUI.enabled = true;

					GUILayout.Space (10.0f);

					GUILayout.Label ("Grid");

					// Grid step, kept between 1 and 8 by the slider and used by every SnapToGrid
					// call.
					grid = (int)CommonGUI.NumberSliderField (grid, 1, 8);

					GUILayout.Space (10.0f);
					if (alternateSpawnPointsEdit)
					{
						GUILayout.Label ("MMB - Test spawn point (mouse position is player position)");
					}
					else
					{
						// Outside alternate-point mode, the selected index is dropped so that
						// moves and removes act on the spawner itself.
						alternatePointSelected = -1;

						SpawnerMenu ();
					}
				}
			}
		}

		private void SpawnerMenu ()
		{
			showLabels = GUILayout.Toggle (showLabels, "Show labels");
			showMarkers = GUILayout.Toggle (showMarkers, "Show markers");
			showAllGizmos = GUILayout.Toggle (showAllGizmos, "Show all gizmos");
			showAllConnections = GUILayout.Toggle (showAllConnections, "Show all connections");

			GUILayout.Space (10.0f);

			GUILayout.Label ("Filter spawners:");

			string textFilter = GUILayout.TextField (filter);

			// Debounce: each edit cancels the pending ApplyFilter and schedules a new one a second
			// later. Typing "abc" quickly therefore rebuilds the list only once.
			if (GUI.changed && textFilter != filter)
			{
				filter = textFilter;
				CancelInvoke ("ApplyFilter");
				Invoke ("ApplyFilter", 1f);
			}

			GUILayout.Space (20.0f);

			DrawSpawner ();
		}

		/// <summary>
		/// Shows the selected spawner's inspector. Each reported change restarts UndoSaveDelay, so
		/// a burst of edits becomes a single undo step saved two seconds after the last one.
		/// </summary>
		private void DrawSpawner ()
		{			
			if (spawnerEditor.Edited != null)
			{
				bool spawnChanged = false;
				spawnerEditor.DrawEditor (spawnCategories, out spawnChanged);

				if (spawnChanged)
				{
					if (undoSaveCoroutine != null)
					{
						StopCoroutine (undoSaveCoroutine);
					}
					undoSaveCoroutine = StartCoroutine (UndoSaveDelay ());
				}
			}
		}			

		void ApplyFilter ()
		{
			// Every level spawner leaves editor mode first, and only the rebuilt list re-enters
			// it. Spawners hidden by the filter therefore stay out of editor mode.
			SetSpawnersEnabled (LevelManager.Instance.SpawnerList, false);

			if (filter.Length == 0)
			{
				AddSpawnersToFiltered (LevelManager.Instance.SpawnerList);

				SetSpawnersEnabled (filteredSpawners, true);
				return;
			}

			// The filter text is taken as a regular expression; an unfinished pattern, such as "[",
			// is matched as plain text.
			Regex regex;
			try
			{
				regex = new Regex (filter, RegexOptions.Compiled);
			}
			catch (ArgumentException)
			{
				regex = new Regex (Regex.Escape (filter), RegexOptions.Compiled);
			}

			AddSpawnersToFiltered (LevelManager.Instance.FindAllSpawners (regex));

			SetSpawnersEnabled (filteredSpawners, true);
		}

		/// <summary>
		/// Recreates the displays with empty caches; SpawnEditWorkspace fills them on the next
		/// repaint.
		/// </summary>
		private void AddSpawnersToFiltered (IEnumerable <Spawner> spawners)
		{
			filteredSpawners.Clear ();

			foreach (var spawner in spawners)
			{
				filteredSpawners.Add (new SpawnerDisplay () {spawner = spawner, isCircuit = false, staticSpawn = null});
			}
		}

		/// <summary>
		/// One overload takes the level's raw spawner list, the other the display list.
		/// </summary>
		private void SetSpawnersEnabled (ICollection <Spawner> spawners, bool val)
		{
			foreach (var spawner in spawners)
			{
				spawner.SetEditorMode (val);
			}
		}

		private void SetSpawnersEnabled (ICollection <SpawnerDisplay> spawners, bool val)
		{
			foreach (var spawner in spawners)
			{
				spawner.spawner.SetEditorMode (val);
			}
		}

		/// <summary>
		/// Started from the inspector path. SaveUndo stops it, so an immediate save replaces a
		/// pending delayed one.
		/// </summary>
		IEnumerator UndoSaveDelay ()
		{
			yield return new WaitForSeconds (2.0f);
			SaveUndoOnGUIEnd ("Spawner changed.");
		}

		protected override void HandleMouseEvents (Rect area)
		{
			// Mouse input on the level is ignored while a sub-editor is open.
			if (spawnerEditor.Edited != null && spawnerEditor.currentEditor != null)
			{
				return;
			}

			// Only clicks outside the panel area and off the editor menu act on the level.
			if (!area.Contains (Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu (Event.current.mousePosition))
			{
				if (Event.current.button == 0)
				{
					if (Event.current.type == EventType.MouseDown)
					{
						GUI.FocusControl (string.Empty);

						switch (mode)
						{
							case SpawnEditMode.CONNECT:

								{
									var probe = ProbeSpawnPoint (Pixelation.Instance.EditorCursorPosition);

									// Connection failures arrive as exceptions; they are shown in
									// a modal message instead of leaving the event handler.
									try
									{
										// On success, the probed spawner becomes the selection.
										if (spawnerEditor.AddNewConnection (probe))
										{
											spawnerEditor.Edit (probe);
										}
									}
									catch (Exception e)
									{
										ShowModalMessage (e.Message);
									}
								}

								break;

							case SpawnEditMode.DISCONNECT:
										
								{
									var probe = ProbeSpawnPoint (Pixelation.Instance.EditorCursorPosition);

									try
									{										
										if (spawnerEditor.RemoveConnection (probe))
										{
											spawnerEditor.Edit (probe);
										}
									}
									catch (Exception e)
									{
										ShowModalMessage (e.Message);
									}
								}

								break;

							case SpawnEditMode.CREATE_OR_CLONE:
								if (alternateSpawnPointsEdit)
								{
									AddAlternateSpawnPoint ();
								}
								else
								{
									AddSpawner ();
								}
								break;

							case SpawnEditMode.MOVE:
								{
									// A click on empty space gives null and clears the selection.
									// A hit also records where the drag starts: the spawner's
									// position, or the alternate point that ProbeSpawnPoint
									// picked.
									var probe = ProbeSpawnPoint (Pixelation.Instance.EditorCursorPosition);

									spawnerEditor.Edit (probe);

									if (probe != null)
									{
										spawnerEditor.EditorOnSelect ();

										if (alternatePointSelected == -1)
										{
											dragAmount = spawnerEditor.Edited.transform.position;
										}
										else
										{
											dragAmount = spawnerEditor.Edited.alternateSpawnPoints [alternatePointSelected];
										}
									}
								}
								break;

							case SpawnEditMode.REMOVE:
								RemoveSpawnPoint ();
								break;
						}
					}
					else
					if (mode == SpawnEditMode.MOVE && Event.current.type == EventType.MouseDrag)
					{
						MoveSpawnPoint ();
					}
				}

				// In alternate-point mode, a middle click starts a spawn test.
				if (Event.current.button == 2 && alternateSpawnPointsEdit && Event.current.type == EventType.MouseDown)
				{
					GUI.FocusControl (string.Empty);
					testSpawn = TestSpawn ();
					// This first step runs TestSpawn's setup and first pass now, so the cursor and
					// the test result are taken at the moment of the click.
					testSpawn.MoveNext ();
				}
			}
		}

		/// <summary>
		/// Draws the cursor in red and the edited spawner's TestSpawn result in magenta. Counting
		/// from 60, it runs 60 passes: one at the click and 59 on later repaints. After that
		/// MoveNext returns false and the field is cleared.
		/// </summary>
		IEnumerator TestSpawn ()
		{
			Vector2 cursor = Pixelation.Instance.EditorCursorPosition;
			Vector2 test = spawnerEditor.Edited.TestSpawn (cursor);

			int frame = 60;

			while (frame > 0)
			{
				Color origColor = GUI.color;
				GUI.color = Color.red;

				CommonGUI.DrawTexture (Pixelation.Instance.GameWorldToScreen (cursor), EditorManager.Instance.entityIcon);
				GUI.color = Color.magenta;
				CommonGUI.DrawTexture (Pixelation.Instance.GameWorldToScreen (test), EditorManager.Instance.entityIcon);

				GUI.color = origColor;

				--frame;

				yield return null;
			}
		}

		/// <summary>
		/// Clones the current selection when there is one. The new spawner is placed at the
		/// grid-snapped cursor, takes lastName, and gets the previous selection's settings copied
		/// in.
		/// </summary>
		private void AddSpawner ()
		{
			if (Event.current.type == EventType.MouseDown)
			{
				GUI.FocusControl (string.Empty);

				var currentSpawner = spawnerEditor.Edited;

				spawnerEditor.currentEditor = null;

				Spawner spawner = LevelManager.Instance.AddNewSpawner ();
				alternatePointSelected = -1;
				SaveUndo ("Add spawn point.");

				if (spawner != null)
				{
					spawner.gameObject.name = lastName;
					spawner.transform.position = ((Vector3)Pixelation.Instance.EditorCursorPosition).SnapToGrid (grid);
					dragAmount = spawner.transform.position;
				}

				if (currentSpawner != null)
				{
					spawner.CopySettings (currentSpawner);
				}

				spawnerEditor.Edit (spawner);
				spawnerEditor.EditorOnSelect ();
				// Rebuilds the list so the new spawner is drawn, provided it matches the filter.
				ApplyFilter ();
			}
		}

		/// <summary>
		/// Adds a grid-snapped alternate point at the cursor; does nothing when no spawner is
		/// selected.
		/// </summary>
		private void AddAlternateSpawnPoint ()
		{
			if (spawnerEditor.Edited == null)
			{
				return;
			}

			Vector2 pos = ((Vector3)Pixelation.Instance.EditorCursorPosition).SnapToGrid (grid);
			spawnerEditor.Edited.alternateSpawnPoints.Add (pos);
			SaveUndo ("Add spawn point.");
		}

		/// <summary>
		/// Outside alternate-point mode, the probed spawner is deleted and the selection cleared.
		/// Inside it, the alternate point that ProbeSpawnPoint picked is removed; when that index
		/// is -1, nothing is removed.
		/// </summary>
		private void RemoveSpawnPoint ()
		{
			var spawner = ProbeSpawnPoint (Pixelation.Instance.EditorCursorPosition);

			if (spawner != null)
			{
				if (!alternateSpawnPointsEdit)
				{
					LevelManager.Instance.RemoveSpawner (spawner);
					ApplyFilter ();	
					spawnerEditor.Edit (null);
					SaveUndoOnMouseUp ("Remove spawn point.");
				}
				else
				{
					if (alternatePointSelected != -1)
					{
						spawner.alternateSpawnPoints.RemoveAt (alternatePointSelected);
						alternatePointSelected = -1;
						SaveUndoOnMouseUp ("Remove spawn point.");
					}
				}
			}
		}

		/// <summary>
		/// Creates the shared editor and loads the prefabs. It subscribes to the connection events
		/// so that each added or deleted connection saves an undo step.
		/// </summary>
		private void Awake ()
		{
			panelWidth = 340;
			spawnerEditor = new Spawner.Editor ();
			spawnerEditor.onAddConnection += OnAddConnection;
			spawnerEditor.onDeleteConnection += OnDeleteConnection;
			UpdateSpawnList ();
		}

		/// <summary>
		/// Ctrl is checked before Alt, so Alt wins when both are held, and holding neither gives
		/// MOVE. While connections are being edited, the same keys give CONNECT and DISCONNECT, and
		/// Shift does nothing.
		/// </summary>
		protected override void Update ()
		{
			base.Update ();

			if (spawnerEditor.Edited != null)
			{
				lastName = spawnerEditor.Edited.gameObject.name;
			}

			if (!spawnerEditor.IsEditingConnections)
			{
				if (Input.GetKeyDown (KeyCode.RightShift) || Input.GetKeyDown (KeyCode.LeftShift))
				{
					// Switching on needs a selection; switching off always works.
					alternateSpawnPointsEdit = !alternateSpawnPointsEdit && spawnerEditor.Edited != null;
				}

				if (EditorManager.Instance.IsCtrl)
				{
					mode = SpawnEditMode.CREATE_OR_CLONE;
				}

				if (EditorManager.Instance.IsAlt)
				{
					mode = SpawnEditMode.REMOVE;
				}

				if (!EditorManager.Instance.IsCtrl && !EditorManager.Instance.IsAlt)
				{
					mode = SpawnEditMode.MOVE;
				}
			}
			else
			{
				mode = SpawnEditMode.MOVE;

				if (EditorManager.Instance.IsCtrl)
				{
					mode = SpawnEditMode.CONNECT;
				}

				if (EditorManager.Instance.IsAlt)
				{
					mode = SpawnEditMode.DISCONNECT;
				}
			}
		}

		private void MoveSpawnPoint ()
		{
			if (Event.current.type == EventType.MouseDrag && spawnerEditor.Edited != null)
			{
				// The y delta is negated because GUI y grows downward while world y grows upward.
				dragAmount += Pixelation.Instance.GetDeltaTransformed (new Vector2 (Event.current.delta.x, -Event.current.delta.y));
				// Example: dragAmount (5.7, 2.2) floors to (5, 2) before it is snapped to the
				// grid.
				Vector2 movePosition = ((Vector3)new Vector2 (Mathf.Floor (dragAmount.x), Mathf.Floor (dragAmount.y))).SnapToGrid (grid);

				if (alternatePointSelected == -1)
				{
					spawnerEditor.Edited.transform.position = movePosition;

					// Only the spawner itself moves its static spawner; moving an alternate point
					// does not.
					spawnerEditor.Edited.MoveStaticSpawner ();
				}
				else
				{
					spawnerEditor.Edited.alternateSpawnPoints [alternatePointSelected] = movePosition;
				}

				SaveUndo ("Move spawn point.");
			}
		}

		private void SaveUndo (string text)
		{
			// Cancels any pending delayed inspector save before the immediate save.
			if (undoSaveCoroutine != null)
			{
				StopCoroutine (undoSaveCoroutine);
			}

			SaveUndoOnMouseUp (text);
		}

		/// <summary>
		/// Loads every Spawn prefab under Resources/Prefabs/Spawns and groups them by
		/// spawnCategory. A category's list is created the first time that category appears.
		/// </summary>
		private void UpdateSpawnList ()
		{
			prefabs = Resources.LoadAll <Spawn> ("Prefabs/Spawns/");

			spawnCategories = new Dictionary <string, List<Spawn>> ();

			for (int i = 0; i < prefabs.Length; ++i)
			{
				Spawn s = prefabs [i];

				List<Spawn> list;

				if (!spawnCategories.TryGetValue (s.spawnCategory, out list))
				{
					list = new List<Spawn> ();
					spawnCategories.Add (s.spawnCategory, list);
				}
					
				list.Add (s);
			}
		}

		/// <summary>
		/// In alternate-point mode it returns the edited spawner and stores ChooseClosest's pick,
		/// with 8.0 as the limit, in alternatePointSelected. Otherwise it casts a 2048-unit ray
		/// along +Z, starting 256 units in front of the point, and looks for a Spawner on each hit
		/// collider's parent.
		/// </summary>
		private Spawner ProbeSpawnPoint (Vector2 position)
		{
			if (alternateSpawnPointsEdit && spawnerEditor.Edited != null)
			{
				alternatePointSelected = spawnerEditor.Edited.alternateSpawnPoints.ChooseClosest (position, 8.0f);
				return spawnerEditor.Edited;
			}
				
			float distance = float.PositiveInfinity;
			var hits = Physics.RaycastAll (new Ray ((Vector3)position + Vector3.back * 256.0f, Vector3.forward), 2048.0f);

			for (int i = 0; i < hits.Length; ++i)
			{
				Transform t = hits [i].collider.transform.parent;

				var spawner = t.GetComponent <Spawner> ();

				if (spawner != null)
				{
					// 8.0 is compared with a squared distance, so a spawner counts only within
					// about 2.83 units (√8) of the cursor. Because distance starts at infinity and
					// the loop returns at once, the first hit that passes, in RaycastAll's order,
					// is returned.
					float newDistance = ((Vector2)spawner.transform.position - position).sqrMagnitude;

					if (distance > newDistance && newDistance < 8.0f)
					{
						distance = newDistance;

						// Closes any open sub-editor when a spawner is found.
						spawnerEditor.currentEditor = null;

						return spawner;
					}
				}
			}

			return null;
		}
	}
}
