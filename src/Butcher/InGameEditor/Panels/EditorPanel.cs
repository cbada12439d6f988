/*
 * Abstract base for the in-game level editor's panels. Each OnGUI pass draws a fixed-width box
 * below the menu bar holding a scroll view that the subclass fills through DoEditorWindow; when
 * F11 has hidden the menu, a one-line notice is drawn instead. Mouse events then go to
 * HandleMouseEvents with that panel rectangle. Undo snapshots are deferred: a subclass calls
 * SaveUndoOnMouseUp or SaveUndoOnGUIEnd, which store a message and raise a flag, and Update or the
 * end of OnGUI later calls UndoManager.SaveLevelUndo and clears the flag. The modal dialog helpers
 * pass their calls to EditorManager from coroutines that wait for the end of the frame.
 */
using System;
using System.Collections;
using Butcher.Game;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.InGameEditor.Panels
{
    /// <summary>
    ///     Base class for level editor panels
    /// </summary>
    public abstract class EditorPanel : MonoBehaviour
    {
        /// <summary>
        ///     Level tile map reference
        /// </summary>
        protected tk2dTileMap level;

        /// <summary>
        /// Raised by SaveUndoOnMouseUp and cleared by Update once a mouse button is released, so a
        /// drag that changes a value on every frame still yields one undo entry.
        /// </summary>
        private bool saveUndoOnMouseUp;
        /// <summary>
        /// Raised by SaveUndoOnGUIEnd and consumed at the end of OnGUI, after DoEditorWindow and
        /// HandleMouseEvents have run.
        /// </summary>
        private bool saveUndoOnGUIEnd;

        /// <summary>
        ///     Publicly accessible variable to determine if view dragging should be disabled while using the panel
        /// </summary>
        [HideInInspector]
        public bool disableViewDragging;

        /// <summary>
        ///     Panel display method, called OnGUI
        /// </summary>
        protected abstract void DoEditorWindow();

        /// <summary>
        ///     Mouse event handler for the panel
        /// </summary>
        /// <param name="area">Panel rectangle</param>
        protected abstract void HandleMouseEvents(Rect area);

        /// <summary>
        ///     Editor menu toggle
        /// </summary>
        protected bool editorMenu = true;

        /// <summary>
        /// Shared by both deferral paths; each setter overwrites it, so the last message set is the
        /// one saved.
        /// </summary>
        private string undoMessage = String.Empty;

        /// <summary>
        ///     Editor width in pixels
        /// </summary>
        protected int panelWidth = 224;

        /// <summary>
        ///     Editor scroll position
        /// </summary>
        private Vector2 scroll = Vector2.zero;

        /// <summary>
        /// Subclasses that override Start must call the base method, or level stays unset.
        /// </summary>
        protected virtual void Start() {
            // get level tile map...
            level = LevelManager.Instance.TileMap;
        }

        protected virtual void Update() {
            if (Input.GetKeyDown(KeyCode.F11)) {
                editorMenu = !editorMenu;
            }
            // The pending save waits for a release of the left, right or middle button (Mouse0 to
            // Mouse2).
            if (saveUndoOnMouseUp) {
                if (Input.GetKeyUp(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse1) || Input.GetKeyUp(KeyCode.Mouse2)) {
                    UndoManager.SaveLevelUndo(undoMessage);
                    saveUndoOnMouseUp = false;
                }
            }
        }

        protected virtual void OnGUI() {
            // reset object ids...
            CommonGUI.Reset();

            // set skin...
            GUI.skin = EditorManager.skin;


            // editor menu...
            var area = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
            // When the menu is hidden, area keeps its zero size, so HandleMouseEvents receives an
            // empty rectangle.
            if (editorMenu) {
                // editor workspace...
                DoEditorWorkspace();

                // set panel area...
                area = new Rect(0.0f, EditorManager.menuBarHeight, panelWidth, Screen.height - EditorManager.menuBarHeight);

                // draw the box...
                GUI.Box(area, String.Empty);

                // draw panel content...
                GUILayout.BeginArea(area);

                // scroll...
                scroll = GUILayout.BeginScrollView(scroll, GUILayout.Width(panelWidth));

                // editor window...
                DoEditorWindow();

                // The End calls close the scroll view and the area in the reverse order of their
                // Begin calls.
                GUILayout.EndScrollView();

                GUILayout.EndArea();
            } else {
                // The space pushes the notice below the menu bar.
                GUILayout.Space(EditorManager.menuBarHeight);
                GUILayout.Label(ToString() + " is hidden (F11 - toggle visibility).");
            }

            // mouse events...
            if (Event.current.button != 1 || disableViewDragging) {
                // Reached only for events that are not right-button events, unless
                // disableViewDragging is set; otherwise right-button events bypass the panel.
                HandleMouseEvents(area);
            }

            // Runs at the end of the pass, so an undo requested while drawing is saved in the same
            // pass.
            if (saveUndoOnGUIEnd) {
                UndoManager.SaveLevelUndo(undoMessage);
                saveUndoOnGUIEnd = false;
            }
        }

        /// <summary>
        /// Several calls before the release collapse into one save that uses the last message.
        /// </summary>
        protected void SaveUndoOnMouseUp(string msg) {
            undoMessage = msg;
            saveUndoOnMouseUp = true;
        }

        /// <summary>
        /// The snapshot is taken at the end of the current or next OnGUI pass, without waiting for
        /// the mouse.
        /// </summary>
        protected void SaveUndoOnGUIEnd(string msg) {
            undoMessage = msg;
            saveUndoOnGUIEnd = true;
        }

        /// <summary>
        /// The dialog opens at the end of the frame, after the current GUI pass has finished
        /// drawing.
        /// </summary>
        public void ShowModalMessage(string msg) {
            StartCoroutine(ShowModalMessageDelayed(msg));
        }

        public void ShowModalError(string msg) {
            StartCoroutine(ShowModalErrorDelayed(msg));
        }

        public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback, Action option2Callback) {
            StartCoroutine(ShowModalQuestionDelayed(question, option1, option2, option1Callback, option2Callback));
        }

        /// <summary>
        /// Overload without a callback for the second option.
        /// </summary>
        public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback) {
            StartCoroutine(ShowModalQuestionDelayed(question, option1, option2, option1Callback));
        }

        private IEnumerator ShowModalMessageDelayed(string msg) {
            yield return new WaitForEndOfFrame();
            EditorManager.Instance.ShowModalMessage(msg);
        }

        private IEnumerator ShowModalErrorDelayed(string msg) {
            yield return new WaitForEndOfFrame();
            EditorManager.Instance.ShowModalError(msg);
        }

        private IEnumerator ShowModalQuestionDelayed(string question, string option1, string option2, Action option1Callback, Action option2Callback) {
            yield return new WaitForEndOfFrame();
            EditorManager.Instance.ShowModalQuestion(question, option1, option2, option1Callback, option2Callback);
        }

        private IEnumerator ShowModalQuestionDelayed(string question, string option1, string option2, Action option1Callback) {
            yield return new WaitForEndOfFrame();
            EditorManager.Instance.ShowModalQuestion(question, option1, option2, option1Callback);
        }

        /// <summary>
        /// Empty hook, called before the panel box is drawn and only while the menu is visible.
        /// </summary>
        protected virtual void DoEditorWorkspace() {
        }
    }
}
