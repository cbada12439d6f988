/*
 * Edits the 2D point lights tagged LevelLight from inside the in-game editor. A cached list of
 * those lights is rebuilt by a deferred scan whenever the panel is enabled or a level loads, and
 * the workspace draws a tinted icon at each visible light. The side window holds one set of light
 * settings. They serve as defaults for new lights and as the live values of the selected light:
 * picking a light copies its values into the fields, and any field that then differs is written
 * back with an undo entry. Holding Ctrl or Alt switches the mouse to adding or deleting lights;
 * otherwise clicks pick and drag.
 */
using System.Collections.Generic;
using Butcher.CameraUtils;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using UnityEngine;

namespace Butcher.InGameEditor.Panels
{
    public class LightingPanel : EditorPanel
    {
        /// <summary>
        /// Lights this panel knows about: filled by InitAllLights from tagged scene lights,
        /// extended by CreateLight and shrunk by delete and remove-all. Workspace icons and
        /// remove-all use only this list, while SelectLight searches the scene by tag.
        /// </summary>
        private List<Light2D> lights = new List<Light2D>();
        /// <summary>
        /// Starts in the move mode, since the static modes array is initialised before any instance
        /// exists.
        /// </summary>
        private EditMode mode = modes[0];
        /// <summary>
        /// These settings are the template for CreateLight and, while a light is selected, its live
        /// values; SelectLight overwrites them from the picked light.
        /// </summary>
        private float lightIntensity = 2.0f;
        /// <summary>
        /// Applied to both Width and Height of a light, and read back from Width only.
        /// </summary>
        private float lightRadius = 128.0f;
        private Color lightColor = Color.white;
        private string lightName = "Light2D";
        private bool shadows = false;
        /// <summary>
        /// Ambient colour seen at enable time or at the last refresh; DrawOptions compares against
        /// it each GUI pass so UpdateAmbient runs once per change rather than on every pass.
        /// </summary>
        private Color oldAmbinet;
        /// <summary>
        /// Null when nothing is picked; set by SelectLight and CreateLight.
        /// </summary>
        private Light2D selectedLight;
        private static EditMode moveLightsMode = new EditMode("Move lights");
        private static EditMode addLightMode = new EditMode("Add light (Ctrl)");
        private static EditMode deleteLightMode = new EditMode("Delete light (Alt)");
        /// <summary>
        /// Element 0 is the initial mode, and this array is what the dropdown lists.
        /// </summary>
        private static EditMode[] modes = new EditMode[] { moveLightsMode, addLightMode, deleteLightMode};
        /// <summary>
        /// Reserved once in Awake and passed to every DropDown call.
        /// </summary>
        private int editModeID;

        override public string ToString()
        {
            return "Lighting";
        }

        void Awake()
        {
            editModeID = CommonGUI.GetNextContentID();
        }

        protected override void DoEditorWindow()
        {
            GUILayout.Label("CTRL - Create light");
            GUILayout.Label("ALT - Delete light");
            GUILayout.Space(10);
            GUILayout.Label("Mode");
            // A choice made here lasts only until the next Update, which resets the mode from the
            // modifier keys.
            mode = CommonGUI.DropDown(editModeID, modes, mode);

            DrawOptions();
        }

        private void OnEnable()
        {
            // Snapshot the ambient colour so DrawOptions only reacts to later changes.
            oldAmbinet = LevelManager.Instance.ambientLight;
            lights.Clear();
            // Cancelling first keeps a repeated OnEnable, also reached through OnLoadLevel, from
            // queuing a second scan that would add every light twice. The zero-delay Invoke runs
            // the scan later rather than inside OnEnable.
            CancelInvoke("InitAllLights");
            Invoke("InitAllLights", 0.0f);
        }

        void OnDisable()
        {
            lights.Clear();
        }

        /// <summary>
        /// Rebuilds the light list and the ambient snapshot for a newly loaded level by repeating
        /// OnEnable.
        /// </summary>
        void OnLoadLevel()
        {
            OnEnable();
        }

        /// <summary>
        /// Keeps only lights tagged LevelLight, so other Light2D objects are never shown or removed
        /// by this panel.
        /// </summary>
        void InitAllLights()
        {
            Light2D[] allLights = FindObjectsOfType<Light2D>();

            for (int i = 0; i < allLights.Length; ++i)
            {
                if (allLights[i].CompareTag("LevelLight"))
                {
                    lights.Add(allLights[i]);
                }
            }
        }

        /// <summary>
        /// Draws one icon per listed light at its screen position, tinted with the light's colour,
        /// using the selected-colour variant for the current selection. Lights culled by the
        /// pixelation camera are skipped.
        /// </summary>
        protected override void DoEditorWorkspace()
        {
            for (int i = 0; i < lights.Count; ++i)
            {
                Light2D l = lights[i];
                if (Pixelation.Instance.IsPointCulled(l.transform.position))
                {
                    continue;
                }

                Vector2 p = Pixelation.Instance.GameWorldToScreen(l.transform.position);
                GUIStyle style = new GUIStyle(GUI.skin.label);
                style.alignment = TextAnchor.MiddleCenter;

                // Push and Pop bracket the tint so GUI.color is restored for the next icon and for
                // later GUI code.
                CommonGUI.PushColor();
                GUI.color = l.Color;

                if (l == selectedLight)
                {
                    GUI.color = CommonGUI.GenerateSelected(GUI.color);
                }

                CommonGUI.DrawTexture(p, EditorManager.Instance.entityIcon);
                CommonGUI.PopColor();
            }
        }
            
        private void DrawOptions()
        {
            DrawLightEditor();
            // The setter is only called when the toggle actually changes, not on every GUI pass.
            bool toggle = GUILayout.Toggle(Pixelation.Instance.LightEnabled, "Lighting enabled");

            if(toggle != Pixelation.Instance.LightEnabled)
            {
                Pixelation.Instance.LightEnabled = toggle;
            }

            // Picks up an ambient change on the next GUI pass and refreshes it once.
            if(oldAmbinet != LevelManager.Instance.ambientLight)
            {
                LevelManager.Instance.UpdateAmbient();
                oldAmbinet = LevelManager.Instance.ambientLight;
            }

            DrawLightingOn();
        }

        private void DrawLightEditor()
        {
            // Only lights in the cached list are destroyed; the list is then emptied, so the
            // workspace has nothing left to draw.
            if (GUILayout.Button("Remove all lights"))
            {
                for (int i = 0; i < lights.Count; ++i)
                {
                    Destroy(lights[i].gameObject);
                }
                lights.Clear();
                SaveUndoOnMouseUp("Removed all lights.");
            }

            GUILayout.Label("Light2D:");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Name", GUILayout.Width(60.0f));
            lightName = GUILayout.TextField(lightName);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Intensity", GUILayout.Width(60.0f));
            lightIntensity = CommonGUI.NumberSliderField(lightIntensity, 0.0f, 2.0f);
            GUILayout.EndHorizontal();

            shadows = GUILayout.Toggle(shadows, "Cast shadow");

            GUILayout.BeginHorizontal();
            GUILayout.Label("Radius", GUILayout.Width(60.0f));
            lightRadius = CommonGUI.NumberSliderField(lightRadius, 1.0f, 512.0f);
            GUILayout.EndHorizontal();

            GUILayout.Label("Color:");
            lightColor = CommonGUI.ColorField(lightColor);

            // Each field is compared with the selected light and written back only on a
            // difference, so a pass with no edits records no undo. Right after SelectLight copies
            // the values in, every comparison is equal. Radius is compared against Width only,
            // then sets both Width and Height.
            if (selectedLight != null)
            {
                if (selectedLight.Intensity != lightIntensity)
                {
                    selectedLight.Intensity = lightIntensity;
                    SaveUndoOnMouseUp("Light intensity change.");
                }

                if (selectedLight.Color != lightColor)
                {
                    selectedLight.Color = lightColor;
                    SaveUndoOnMouseUp("Light color change.");
                }

                if (selectedLight.Width != lightRadius)
                {
                    selectedLight.Width = lightRadius;
                    selectedLight.Height = lightRadius;
                    SaveUndoOnMouseUp("Light radius change.");
                }

                if (selectedLight.gameObject.name != lightName)
                {
                    selectedLight.gameObject.name = lightName;
                    SaveUndoOnMouseUp("Light name change.");
                }

                if (selectedLight.CastShadows != shadows)
                {
                    selectedLight.CastShadows = shadows;
                    SaveUndoOnMouseUp("Light shadow casting change.");
                }
            }
        }

        private void DrawLightingOn()
        {

        }

        private void SetAllLightEnabled(bool enabled)
        {
            Light2D[] allLights = FindObjectsOfType<Light2D>();
            for (int i = 0; i < allLights.Length; ++i)
            {
                allLights[i].enabled = enabled;
            }
        }

        /// <summary>
        /// The new light takes every current field value and is placed at the editor cursor,
        /// keeping the z of the created object. It becomes the selection and joins the cached list,
        /// so it is drawn at once.
        /// </summary>
        private void CreateLight()
        {
            selectedLight = LevelManager.Instance.CreateEmptyLight();
            selectedLight.gameObject.name = lightName;
            selectedLight.Intensity = lightIntensity;
            selectedLight.Color = lightColor;
            selectedLight.Width = lightRadius;
            selectedLight.Height = lightRadius;
            selectedLight.CastShadows = shadows;

            selectedLight.transform.position = new Vector3(Pixelation.Instance.EditorCursorPosition.x, Pixelation.Instance.EditorCursorPosition.y, selectedLight.transform.position.z);

            lights.Add(selectedLight);
        }

        /// <summary>
        /// Ignores the mouse while it is over the panel area or an editor menu, so clicks on the
        /// GUI do not also edit lights. Clearing keyboard focus on each press stops a text field
        /// such as the name from keeping input.
        /// </summary>
        protected override void HandleMouseEvents(Rect area)
        {
            if (!area.Contains(Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition))
            {
                if (mode == moveLightsMode)
                {
                    if (Event.current.type == EventType.MouseDown)
                    {
                        GUI.FocusControl(string.Empty);
                        // A press picks the light under the cursor, or clears the selection if
                        // none is near.
                        SelectLight(Pixelation.Instance.EditorCursorPosition);
                    }

                    if (Event.current.type == EventType.MouseDrag && selectedLight != null)
                    {
                        // Dragging moves the selection to the cursor while keeping its z; undo is
                        // saved only when the position actually changed.
                        Vector3 targetPosition = new Vector3(Pixelation.Instance.EditorCursorPosition.x, Pixelation.Instance.EditorCursorPosition.y, selectedLight.transform.position.z);
                        if (selectedLight.transform.position != targetPosition)
                        {
                            selectedLight.transform.position = targetPosition;
                            SaveUndoOnMouseUp("Light position changed.");
                        }
                    }
                }
                else if (mode == addLightMode)
                {
                    if (Event.current.type == EventType.MouseDown)
                    {
                        GUI.FocusControl(string.Empty);
                        CreateLight();
                        SaveUndoOnMouseUp("Added light.");
                    }
                }
                else if (mode == deleteLightMode)
                {
                    if (Event.current.type == EventType.MouseDown)
                    {
                        GUI.FocusControl(string.Empty);
                        // Deleting goes through the same pick, so a click away from any light
                        // removes nothing.
                        SelectLight(Pixelation.Instance.EditorCursorPosition);
                        if (selectedLight != null)
                        {
                            lights.Remove(selectedLight);
                            Destroy(selectedLight.gameObject);
                            SaveUndoOnMouseUp("Removed light.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mode follows the modifier keys every frame. With Ctrl and Alt both held, Alt is
        /// checked second and wins; with neither held the mode returns to moving.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (EditorManager.Instance.IsCtrl)
            {
                mode = addLightMode;
            }

            if (EditorManager.Instance.IsAlt)
            {
                mode = deleteLightMode;
            }

            if (!EditorManager.Instance.IsCtrl && !EditorManager.Instance.IsAlt)
            {
                mode = moveLightsMode;
            }
        }

        /// <summary>
        /// Searches the scene by tag, not the cached list, for lights within 8 world units of pos.
        /// The loop does not stop at a hit, so with several in range the last one found wins. A hit
        /// loads all editing fields from the light, so DrawLightEditor sees no difference. Example:
        /// a cursor at (100, 50) picks a light at (104, 53), which is 5 units away.
        /// </summary>
        private void SelectLight(Vector2 pos)
        {
            GameObject[] allLights = GameObject.FindGameObjectsWithTag("LevelLight");
            selectedLight = null;

            for (int i = 0; i < allLights.Length; ++i)
            {
                Light2D l = allLights[i].GetComponent<Light2D>();
                // Converting to Vector2 drops z, so only the x/y distance counts.
                Vector2 spos = l.transform.position;
                if ((spos - pos).magnitude < 8.0f)
                {
                    selectedLight = l;
                    lightIntensity = l.Intensity;
                    lightColor = l.Color;
                    lightRadius = l.Width;
                    lightName = l.gameObject.name;
                    shadows = l.CastShadows;
                }
            }
        }
    }
}
