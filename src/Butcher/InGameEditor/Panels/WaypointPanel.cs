/*
 * Editor panel for laying out waypoint graphs. A left click or drag outside the panel and the
 * editor menu adds, selects and drags, links or unlinks, or deletes waypoints of one chosen group
 * at the editor cursor position. Held modifier keys pick the edit mode every frame in Update, and
 * HandleMouseEvents routes each mouse event to the matching action, which acts only on its own
 * event type. The selection lives in the shared Waypoint.Selected, while previousSelected carries
 * the first click of a link from one event to the next. Enabling the panel shows the chosen group
 * in the editor, and disabling or destroying it hides that group again.
 */
using UnityEngine;
using System;
using Butcher.CameraUtils;
using Butcher.Game.AI;

namespace Butcher.InGameEditor.Panels {
  public class WaypointPanel : EditorPanel {
    /// <summary>
    /// Pairs a group enum value with a name taken once from the enum's ToString, which this type's
    /// own ToString returns.
    /// </summary>
    private class WaypointGroupWrapper {
      public WaypointManager.GroupType groupType;
      public string name;
      public WaypointGroupWrapper(WaypointManager.GroupType type) {
        groupType = type;
        name = type.ToString();
      }
      public override string ToString() {
        return name;
      }
    }

    private static EditMode moveNodesMode = new EditMode("Move nodes");
		private static EditMode addNodesMode = new EditMode("Add nodes (Ctrl)");
		private static EditMode connectDisconnectMode = new EditMode("Connect/Disconnect nodes (Shift)");
		private static EditMode deleteMode = new EditMode("Delete node (Alt)");

		/// <summary>
		/// Static, so the one-way choice is shared by every panel instance and kept for as long as
		/// the program runs.
		/// </summary>
		private static bool oneWayConnect = false;

		/// <summary>
		/// Held modifier keys replace the current mode every Update; with no modifier held, Update
		/// sets moveNodesMode, which is also the first entry and the starting mode.
		/// </summary>
		private static EditMode[] modes = new EditMode[] {moveNodesMode, addNodesMode, connectDisconnectMode, deleteMode}; 

		private Vector2 dragAmount;
    private Waypoint previousSelected;
		private EditMode mode = modes[0];

    private WaypointGroupWrapper currentGroup;
		private WaypointGroupWrapper[] groups;

		public override string ToString() {
			return "Waypoints";
		}


    private int waypointGroupID;
    private int editModeID;

		private void Awake() {
			waypointGroupID = CommonGUI.GetNextContentID();
			editModeID = CommonGUI.GetNextContentID();


			// One wrapper is built per GroupType value, in Enum.GetValues order; the enum needs at
			// least one value because groups[0] becomes the starting group.
			Array arr = Enum.GetValues(typeof(WaypointManager.GroupType));
			groups = new WaypointGroupWrapper[arr.Length];
			for (int i = 0; i < arr.Length; i++) {
				groups[i] = new WaypointGroupWrapper((WaypointManager.GroupType)arr.GetValue(i));
			}

			currentGroup = groups[0];
		}

		private void OnEnable() {
      SelectGroup(currentGroup);
    }

    private void OnDestroy() {
      HideGroup(currentGroup);
    }
    private void OnDisable() {
      HideGroup(currentGroup);
    }

    /// <summary>
    /// Makes the wrapper current and turns on editor visibility for its group; DrawOptions hides
    /// the previous group before calling this, so the old group does not stay shown.
    /// </summary>
    private void SelectGroup(WaypointGroupWrapper groupWrapper) {
      HideGroup(groupWrapper);
      currentGroup = groupWrapper;
      WaypointManager.Current.GetGroup(groupWrapper.groupType).SetEditorVisible(true);
    }
    private void HideGroup(WaypointGroupWrapper groupWrapper) {
      WaypointManager.Current.GetGroup(groupWrapper.groupType).SetEditorVisible(false);
    }


		protected override void DoEditorWindow() {
      GUILayout.Label("CTRL - Create waypoint");
			GUILayout.Label("ALT - Delete waypoint");
      GUILayout.Space(10);
			DrawOptions();
		}

		private void DrawOptions() {
      GUILayout.Label("Waypoint group");
      WaypointGroupWrapper temp = CommonGUI.DropDown(waypointGroupID, groups, currentGroup);
      oneWayConnect = GUILayout.Toggle(oneWayConnect, "One-way connect");

      if (temp != currentGroup) {
        HideGroup(currentGroup);
        currentGroup = temp;
        SelectGroup(currentGroup);
      }

			GUILayout.Label("Mode");
			mode = CommonGUI.DropDown(editModeID, modes, mode);
		}

		protected override void Update() {
			base.Update();
			// Later checks win: with Ctrl and Alt both held the mode ends as deleteMode, and with
			// Ctrl and Shift it ends as connectDisconnectMode. Because this runs every frame, a
			// mode picked from the dropdown holds only until the next Update.
			if (EditorManager.Instance.IsCtrl) {
				mode = addNodesMode;
			}
			if (EditorManager.Instance.IsShift) {
				mode = connectDisconnectMode;
			}
			if (EditorManager.Instance.IsAlt) {
				mode = deleteMode;
			}

			if (!EditorManager.Instance.IsCtrl && !EditorManager.Instance.IsShift && !EditorManager.Instance.IsAlt) {
				mode = moveNodesMode;
			}
		}

		protected override void HandleMouseEvents(Rect area) {
      // Skips events over the panel's own area or the editor menu, and any button other than the
      // left one (button 0).
      if (area.Contains(Event.current.mousePosition) || EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition) || Event.current.button != 0) return;

      if (mode == connectDisconnectMode) {
        ConnectDisconnect();
      } else {
        if (mode == deleteMode) {
          DeleteWaypoint();
        } else if (mode == moveNodesMode) {
          SelectWaypoint();
        } else if (mode == addNodesMode) {
          Waypoint.Selected = null;
          AddWaypoint();
        } 
        // Clearing this keeps a click made in another mode from becoming the first end of a later
        // link.
        previousSelected = null;
      }
      // Move mode runs both SelectWaypoint and MoveWaypoint; the first acts only on MouseDown and
      // the second only on MouseDrag, so a press picks the waypoint and the following drags move
      // it.
      if (mode == moveNodesMode) {
        MoveWaypoint();
      }
      
		}

    private void ConnectDisconnect() {
			if (Event.current.type == EventType.MouseDown) {
				// Passing an empty control name removes keyboard focus from any GUI control.
				GUI.FocusControl(string.Empty);

				// Each press shifts the selection: the waypoint selected before becomes the first
				// end and the waypoint under the cursor becomes the second.
				previousSelected = Waypoint.Selected;
				Waypoint.Selected = WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				if (previousSelected != null && Waypoint.Selected != null) {
					// Two waypoints that are already related get unlinked; otherwise they are
					// joined, one-way from the first click to the second when oneWayConnect is
					// set.
					if (previousSelected.isRelatedTo(Waypoint.Selected)) {
						Waypoint.Selected.DisconnectFrom(previousSelected);
					} else {
            if (oneWayConnect) {
              previousSelected.ConnectOneWayTo(Waypoint.Selected);
            } else {
              Waypoint.Selected.ConnectTo(previousSelected);
            }
					}

          SaveUndoOnMouseUp("Connect/Disconnect waypoints.");
					// Waypoint.Selected still holds the second waypoint, so links chain: clicking
					// A, B, then C links A to B and then B to C.
					previousSelected = null;
				}
			}
		}

		private void SelectWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				GUI.FocusControl(string.Empty);

				Waypoint.Selected = WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);

				if (Waypoint.Selected != null) {
					// dragAmount starts at the waypoint's position so MoveWaypoint can add each
					// drag delta to it.
					dragAmount = Waypoint.Selected.Position;
				}
			}
		}

		private void AddWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				GUI.FocusControl(string.Empty);

				WaypointManager.Current.AddWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
        SaveUndoOnMouseUp("Add waypoint.");
			}
		}

		private void MoveWaypoint() {
			if (Event.current.type == EventType.MouseDrag) {
				GUI.FocusControl(string.Empty);

				if (Waypoint.Selected != null) {
					// The delta's y is negated before transforming because GUI y grows downward;
					// the running sum, not the waypoint's own Position, is what each drag event
					// writes back.
					dragAmount += Pixelation.Instance.GetDeltaTransformed(new Vector2(Event.current.delta.x, -Event.current.delta.y));
					Waypoint.Selected.Position = dragAmount;
          SaveUndoOnMouseUp("Move waypoint.");
				}
			}
		}

		private void DeleteWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				GUI.FocusControl(string.Empty);

				Waypoint w = WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				WaypointManager.Current.RemoveWaypoint(currentGroup.groupType, w);
				Waypoint.Selected = null;
        SaveUndoOnMouseUp("Delete waypoint.");
			}
		}
  }
}
