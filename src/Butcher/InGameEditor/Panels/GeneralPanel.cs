/*
 * Editor panel for level-wide settings held on LevelManager.Instance: the gate and
 * first-of-hideout flags, the palette (inside Unity only), the sky color, and two parallax layers.
 * Each control's returned value is compared with the current one, and the level is written only
 * when they differ. Most changes then call SaveUndoOnMouseUp, so the undo entry is recorded when
 * the mouse button is released. The parallax texture dropdowns use IDs reserved in Awake and the
 * texture list that OnEnable loads from "Textures/Parallax".
 */
using Butcher.Game;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.InGameEditor.Panels
{
    public class GeneralPanel : EditorPanel
    {
        /// <summary>
        ///     Max ids for sprite selection
        /// </summary>
        private const int maxIDs = 5;

        /// <summary>
        /// Asset paths offered in every texture dropdown; reloaded each time the panel is enabled.
        /// </summary>
        private string[] parallaxTexturePaths;
        /// <summary>
        /// Dropdown IDs, one per texture row, for each layer; their length of maxIDs caps how many
        /// rows are drawn.
        /// </summary>
        int[] parallax1SpriteID = new int[maxIDs];
        int[] parallax2SpriteID = new int[maxIDs];

        public override string ToString() {
            return "General";
        }

        /// <summary>
        /// Reserves the IDs once, alternating between the two layers, so each dropdown keeps its
        /// identity across GUI passes.
        /// </summary>
        private void Awake() {
            for (int i = 0; i < maxIDs; i++) {
                parallax1SpriteID[i] = CommonGUI.GetNextContentID();
                parallax2SpriteID[i] = CommonGUI.GetNextContentID();
            }

        }

        private void OnEnable() {
            parallaxTexturePaths = UnityShared.Common.Utils.GetAssetsInDirectory<Texture>("Textures/Parallax").ToArray();
        }


        private void OnDestroy() {
        }

        private void OnDisable() {
        }

        protected override void DoEditorWindow() {

            // is gate toggle...
            var isGateToggle = GUILayout.Toggle(LevelManager.Instance.isGate, "is gate");
            // The flag takes effect immediately; only the undo entry waits for the mouse release.
            if (isGateToggle != LevelManager.Instance.isGate) {
                LevelManager.Instance.isGate = isGateToggle;
                SaveUndoOnMouseUp("Is gate");
            }

            // is first toggle...
            var isFirstToggle = GUILayout.Toggle(LevelManager.Instance.isFirst, "is the first of the hideout");
            if (isFirstToggle != LevelManager.Instance.isFirst) {
                LevelManager.Instance.isFirst = isFirstToggle;
                SaveUndoOnMouseUp("Is first");
            }

            // For example, with four palettes the label reads "0 - 3". A change is applied to the
            // level and passed to SetupPalette at once.
            if (GameManager.IsInsideUnity()) {
                // palette index..
                GUILayout.Label("Palette number (" + 0 + " - " + (GameManager.Instance.palettes.Length - 1) + "):");
                var newPaletteIndex = CommonGUI.IntField(LevelManager.Instance.palette, 40);
                if (newPaletteIndex != LevelManager.Instance.palette) {
                    LevelManager.Instance.palette = newPaletteIndex;
                    GameManager.Instance.SetupPalette(newPaletteIndex);
                }
            }

            // sky color...
            GUILayout.Label("Sky color:");
            Color newSkyColor = CommonGUI.ColorField(LevelManager.Instance.SkyColor);
            // ColorField can report a change on every frame of a drag, but the deferred save still
            // records one undo entry.
            if (newSkyColor != LevelManager.Instance.SkyColor) {
                LevelManager.Instance.SkyColor = newSkyColor;
                SaveUndoOnMouseUp("Sky color change.");
            }

            // Both layers use the same editor, each with its own ID array.
            DrawParallaxEditor("Parallax 1", parallax1SpriteID, LevelManager.Instance.parallax1);
            DrawParallaxEditor("Parallax 2", parallax2SpriteID, LevelManager.Instance.parallax2);
        }

        private void DrawParallaxEditor(string name, int[] spriteSelectID, Butcher.Game.Environment.Parallax parallax)
        {
            GUILayout.Label(name);
            GUILayout.Space(10);

            GUILayout.Label("Textures / animation:");

            int removeIndex = -1;
            // The row count is the smaller of the ID count and the texture count; for example,
            // seven textures with five IDs draw five rows.
            for (int i = 0, texCount = Mathf.Min(spriteSelectID.Length, parallax.TexturesCount); i < texCount; ++i) {
                GUILayout.BeginHorizontal();

                string currentTexture = parallax.GetTextureName(i);
                string newTextureName = CommonGUI.DropDown(spriteSelectID[i], parallaxTexturePaths, currentTexture);
                // SetTexture is followed by ApplyTextureChanges to rebuild the layer with the new
                // texture.
                if (newTextureName != currentTexture) {
                    parallax.SetTexture(i, newTextureName);
                    parallax.ApplyTextureChanges();
                    SaveUndoOnMouseUp("Parallax texture change.");
                }

                // Row 0 has no remove button, so the first texture cannot be removed here; the
                // removal waits until after the loop so that indices stay valid while rows are
                // drawn.
                if (i > 0 && GUILayout.Button("-", GUILayout.Width(16))) {
                    removeIndex = i;
                }

                GUILayout.EndHorizontal();
                GUILayout.Space(5);
            }

            if (removeIndex != -1) {
                parallax.RemoveTexture(removeIndex);
                parallax.ApplyTextureChanges();
            }

            //add texture for animation button
            if (GUILayout.Button("+", GUILayout.Width(16))) {
                // Adds a texture named "Default", which the new row's dropdown can then change.
                parallax.AddTexture("Default");
                parallax.ApplyTextureChanges();
            }

            // The "enabled" toggle reads and sets the layer GameObject's own active flag.
            bool isActive = GUILayout.Toggle(parallax.gameObject.activeSelf, "enabled");
            if (isActive != parallax.gameObject.activeSelf) {
                parallax.gameObject.SetActive(isActive);
                SaveUndoOnMouseUp("Parallax enabled change.");
            }


            // animation delay
            GUILayout.Label("Animation delay:");
            float newDelay = CommonGUI.AutoField(parallax.AnimationDelay);
            if (newDelay != parallax.AnimationDelay) {
                parallax.AnimationDelay = newDelay;
            }

            GUILayout.Space(10);

            // offset...
            GUILayout.Label("Offset:");
            // Offset and movement scale below follow the same rule: write on change, then save
            // undo on mouse release.
            var newOffset = CommonGUI.Vector2Field(parallax.Offset);
            if (newOffset != parallax.Offset) {
                parallax.Offset = newOffset;
                SaveUndoOnMouseUp("Parallax offset change.");
            }

            GUILayout.Space(10);

            // movement scale...
            GUILayout.Label("Movement scale:");
            float newScale = CommonGUI.FloatField(parallax.MovementMultiplier, 40);
            if (newScale != parallax.MovementMultiplier) {
                parallax.MovementMultiplier = newScale;
                SaveUndoOnMouseUp("Parallax movement scale change.");
            }

            // repeat Y...
            bool newRepeatY = GUILayout.Toggle(parallax.RepeatY, "repeat Y");
            if (newRepeatY != parallax.RepeatY) {
                parallax.RepeatY = newRepeatY;
                SaveUndoOnMouseUp("Parallax repeat Y change.");
            }

            GUILayout.Space(20);
        }

        /// <summary>
        /// The general panel has no mouse handling.
        /// </summary>
        protected override void HandleMouseEvents(Rect area) {
        }
    }
}
