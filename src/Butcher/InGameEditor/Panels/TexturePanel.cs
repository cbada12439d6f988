/*
 * Paints textures, decals or alpha resets onto a level layer through a LevelTextureProcessor that
 * this panel creates and configures. Awake builds the processor and selects sprite 0. Start binds
 * it to the foreground layer and to the level's tile size. DoEditorWindow draws the mode toggles,
 * the layer, blending and filter choices and the sprite pickers, and writes each choice straight
 * into the processor's fields. HandleMouseEvents snaps the cursor, moves a preview brush, and on a
 * left click or drag outside the panel calls the processor method for the current mode and queues
 * an undo save. Ctrl-drag shifts the texture offset instead, and the scroll wheel resizes the
 * brush.
 */
namespace Butcher.InGameEditor.Panels {
    using Butcher.CameraUtils;
    using Butcher.Core;
    using Butcher.Game.Level;

    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    using UnityShared.Common;

    /// <summary>
    /// Class used to edit a map's textures inside the game. A UI window is used to
    /// choose the texture to use.
    /// </summary>
    public class TexturePanel : EditorPanel {

        #region See the textures available at any given moment

        /// <summary>
        /// The processor that draws the textures onto the level
        /// </summary>
        private LevelTextureProcessor textureProcessor;

        /// <summary>
        /// The currently selected sprite filter
        /// </summary>
        private List<int> selectedFilter;

        /// <summary>
        /// The current filter's name displayed on the UI
        /// </summary>
        private string selectedFilterName;

        /// <summary>
        /// Filter drop down ID
        /// </summary>
        private int filterDropDownID = CommonGUI.GetNextContentID();

        /// <summary>
        /// The colors of the texture, as pixel data
        /// </summary>
        private Color32[] textureColors;

        /// <summary>
        /// Blending drop down ID
        /// </summary>
        private int blendingMenuID;

        // scroll rect's current position
        private Vector2 scrollPosition, outlineScrollPosition;

        /// <summary>
        /// The mouse position
        /// </summary>
        private Vector2 mousePos, dragTextureOffset;

        /// <summary>
        /// maxOffset is the upper end of the offset sliders and the wrap length for Ctrl-drag
        /// offsets; maxSize is the largest brush size in pixels for both the slider and the scroll
        /// wheel.
        /// </summary>
        private const int maxOffset = 32, maxSize = 128;

        /// <summary>
        /// Enum for available modes
        /// </summary>
        public enum DrawingMode { TEXTURE, DECAL, RESET_ALPHA }

        #endregion See the textures available at any given moment

        /// <summary>
        /// snapToGrid makes HandleMouseEvents round the cursor to tile multiples; drawEdges shows
        /// the outline picker and is passed to DrawLevelTexture.
        /// </summary>
        private bool drawEdges = false, snapToGrid = true;

        /// <summary>
        /// Brush side length in pixels, kept to a multiple of 8 between 8 and maxSize by the slider
        /// and the wheel; the draw calls receive half of it.
        /// </summary>
        private int brushSize = 1 * 16;

        /// <summary>
        /// Picks which preview is shown and which processor call a click makes; RESET_ALPHA hides
        /// all texture pickers and offsets.
        /// </summary>
        private DrawingMode drawingMode = DrawingMode.TEXTURE;

        #region Callback delegates

        /// <summary>
        /// Selects the specified texture from the textures list.
        /// </summary>
        /// <param name="id">The ID of the texture to select</param>
        private delegate void ChooseSprite(int id);

        #endregion Callback delegates

        /// <summary>
        /// The decal renderer used to display previews
        /// </summary>
        [SerializeField]
        private SpriteRenderer decalBrush;

        /// <summary>
        /// Quad whose material shows the part of the mapped texture under the cursor in TEXTURE and
        /// RESET_ALPHA modes; exactly one of the two brushes is active after each mouse event.
        /// </summary>
        [SerializeField]
        private MeshRenderer textureBrush;

        #region Unity callbacks

        /// <summary>
        /// Awake
        /// </summary>
        private void Awake() {
            blendingMenuID = CommonGUI.GetNextContentID();

            scrollPosition = Vector2.zero;
            outlineScrollPosition = Vector2.zero;

            textureProcessor = new LevelTextureProcessor();

            // Gives selectedFilter a list from the first filter already in Awake; Start assigns
            // the same entry again together with its display name.
            selectedFilter = textureProcessor.filteredSprites[LevelTextureProcessor.filters[0]];
            // Selects the first sprite so CurrentTexture is set before the first preview is drawn.
            ChooseTexture(0);
        }

        #endregion Unity callbacks

        #region GUI panel stuff

        /// <summary>
        /// Returns the tab name
        /// </summary>
        /// <returns>The tab name</returns>
        public override string ToString() {
            return "Textures";
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override void Start() {
            base.Start();

            textureProcessor.visualLevelLayer = LevelManager.Instance.Foreground;
            // The tile size is truncated to an int and drives the cursor snapping in
            // HandleMouseEvents.
            textureProcessor.tileSize = (int) level.data.tileSize.x;
            selectedFilterName = LevelTextureProcessor.filters[0];
            selectedFilter = textureProcessor.filteredSprites[selectedFilterName];
        }

        /// <summary>
        /// Do the editor window.
        /// </summary>
        protected override void DoEditorWindow() {
            DrawOptions();

            DrawLayerMenu();

            DrawBlendingMenu();

            // Reset alpha needs no texture, so the filter and both pickers are skipped in that
            // mode.
            if (drawingMode != DrawingMode.RESET_ALPHA) {
                GUILayout.Label("Texture filter:");
                string newName = CommonGUI.DropDown(filterDropDownID, LevelTextureProcessor.filters, selectedFilterName);
                // The filter list is looked up by name only when the dropdown returns a different
                // name.
                if (newName != selectedFilterName) {
                    selectedFilter = textureProcessor.filteredSprites[newName];
                    selectedFilterName = newName;
                }

                // texture preview
                scrollPosition = DrawSprites(scrollPosition, "texture", this.textureProcessor.CurrentTexture,
                    selectedFilter, this.ChooseTexture);

                if (drawEdges) {
                    // The outline picker always lists the "outline" sprites and passes the
                    // processor's ChooseOutline straight through as the callback.
                    outlineScrollPosition = DrawSprites(outlineScrollPosition, "outline", this.textureProcessor.CurrentOutline,
                        this.textureProcessor.filteredSprites["outline"], this.textureProcessor.ChooseOutline);
                }

                GUILayout.Space(40f);
            }
        }

        /// <summary>
        /// Draws the options before drawing
        /// </summary>
        private void DrawOptions() {
            GUILayout.Label("MMB - pick texture");

            GUILayout.BeginHorizontal();
            // The three toggles act as radio buttons: each shows as on only for its own mode, and
            // clicking an inactive one returns true and switches the mode.
            if (GUILayout.Toggle(drawingMode == DrawingMode.TEXTURE, "Texture"))
                drawingMode = DrawingMode.TEXTURE;

            if (GUILayout.Toggle(drawingMode == DrawingMode.DECAL, "Decal"))
                drawingMode = DrawingMode.DECAL;

            if (GUILayout.Toggle(drawingMode == DrawingMode.RESET_ALPHA, "Reset alpha"))
                drawingMode = DrawingMode.RESET_ALPHA;

            GUILayout.EndHorizontal();

            snapToGrid = GUILayout.Toggle(snapToGrid, "Snap to tiles");

            // Decal mode shows no brush size or offset; reset alpha shows the brush size only.
            if (drawingMode != DrawingMode.DECAL) {
                if (drawingMode != DrawingMode.RESET_ALPHA) {
                    drawEdges = GUILayout.Toggle(drawEdges, "Draw edges");
                    textureProcessor.drawOnlyEdgesLighting = GUILayout.Toggle(textureProcessor.drawOnlyEdgesLighting, "Redraw only edges lighting");
                    textureProcessor.canDrawEdgesLighting = GUILayout.Toggle(textureProcessor.canDrawEdgesLighting, "Can draw edges lighting");

                    if (drawEdges) {
                        GUILayout.Label("Edge size:");
                        textureProcessor.edgeSize = CommonGUI.IntField(textureProcessor.edgeSize, 40);
                    }
                }

                GUILayout.Space(10f);
                GUILayout.BeginHorizontal();
                GUILayout.Label("Brush size");
                // The slider value is rounded to the nearest multiple of 8 and clamped to
                // 8..maxSize; for example 21 gives 21/8 = 2.625, which rounds to 3, so 24.
                this.brushSize = Mathf.Clamp(Mathf.RoundToInt(CommonGUI.NumberSliderField(this.brushSize, 1f, maxSize) / 8f) * 8, 8, maxSize);
                GUILayout.EndHorizontal();

                if (drawingMode != DrawingMode.RESET_ALPHA) {
                    GUILayout.Label("Texture offset:");
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("x");
                    // Offsets are truncated to whole pixels in the range 0..maxOffset.
                    textureProcessor.textureOffset.x = (int) CommonGUI.NumberSliderField(this.textureProcessor.textureOffset.x, 0f, maxOffset);
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("y");
                    textureProcessor.textureOffset.y = (int) CommonGUI.NumberSliderField(this.textureProcessor.textureOffset.y, 0f, maxOffset);
                    GUILayout.EndHorizontal();
                }
            }

            GUILayout.Space(10f);
        }

        /// <summary>
        /// Chooses the current tile texture.
        /// </summary>
        /// <param name="tex">The texture to use</param>
        private void ChooseTexture(int tex) {
            textureProcessor.ChooseTexture(tex);

            Debug.Log(textureProcessor.MappedTexture);
        }

        /// <summary>
        /// Draws the layer menu
        /// </summary>
        private void DrawLayerMenu() {
            GUILayout.Label("Texture layer");
            // The two toggles act as a radio pair on the processor's layer, comparing it with the
            // LevelManager layers by reference.
            if (GUILayout.Toggle(textureProcessor.visualLevelLayer == LevelManager.Instance.Foreground, "Foreground")) {
                textureProcessor.visualLevelLayer = LevelManager.Instance.Foreground;
            }
            if (GUILayout.Toggle(textureProcessor.visualLevelLayer == LevelManager.Instance.Background, "Background")) {
                textureProcessor.visualLevelLayer = LevelManager.Instance.Background;
            }

            GUILayout.Space(10f);
        }

        /// <summary>
        /// Draws the blendings
        /// </summary>
        private void DrawBlendingMenu() {
            if (drawingMode != DrawingMode.RESET_ALPHA) {
                GUILayout.Label("Blending function");
                textureProcessor.currentBlending
                    = CommonGUI.DropDown(blendingMenuID, LevelTextureProcessor.blendings, textureProcessor.currentBlending);

                GUILayout.Space(10f);
            }
        }

        /// <summary>
        /// Draws the provided selected sprite, and its available sprites of choice.
        /// </summary>
        /// <param name="scrollPosition">The textures scroll position</param>
        /// <param name="name">The displayed name of the sprite kind</param>
        /// <param name="currentSprite">The selected sprite ID</param>
        /// <param name="spriteIDs">The sprite IDs to draw</param>
        /// <param name="chooseSprite">The sprite chosen callback</param>
        /// <returns>The new sprite scroll rect position</returns>
        private Vector2 DrawSprites(Vector2 scrollPosition, string name, int currentSprite, List<int> spriteIDs, ChooseSprite chooseSprite) {
            GUILayout.Label("Selected " + name);

            // The selected sprite is shown at double size in a fixed 32-pixel-high view; a
            // negative id leaves it empty.
            GUILayout.BeginScrollView(Vector2.zero, GUILayout.Height(32f));
            if (currentSprite >= 0) {
                Texture mainTex = textureProcessor.textures[currentSprite].texture;
                Rect rSprite = textureProcessor.textures[currentSprite].textureRect;

                // Texture coordinates are the sprite rect divided by the atlas size; for example x
                // = 32 in a 256-wide atlas gives u = 0.125.
                GUI.DrawTextureWithTexCoords(new Rect(0, 0, rSprite.width * 2, rSprite.height * 2), mainTex,
                    new Rect(rSprite.x / mainTex.width, rSprite.y / mainTex.height, rSprite.width / mainTex.width,
                            rSprite.height / mainTex.height));
            }

            GUILayout.EndScrollView();

            GUILayout.Space(10f);

            GUILayout.Label("Available " + name + "s");
            GUILayout.BeginScrollView(Vector2.zero, GUILayout.Height(124f));

            // This call fills the processor's textureLayout for these ids, which the loop below
            // reads, so it must run first; the returned y becomes the content height.
            Rect textureLayoutRect = this.textureProcessor.ComputeTextureGridLayout(spriteIDs, 2f, 196f);
            // The view is 15 pixels wider than the 196-pixel content to leave room for the
            // vertical bar that is always shown; the content is at least 120 high, so short lists
            // don't scroll.
            scrollPosition = GUI.BeginScrollView(new Rect(0f, 0f, 196f + 15f, 120f), scrollPosition,
                new Rect(0f, 0f, 196f, Mathf.Max(120f, textureLayoutRect.y)), false, true);

            for (int k = 0; k < spriteIDs.Count; k++) {
                int id = spriteIDs[k];
                Texture tex = textureProcessor.textures[id].texture;
                var texRect = textureProcessor.textures[id].textureRect;
                // Layout rects are indexed by sprite id, not by position in the list.
                var layoutRect = textureProcessor.textureLayout[id];

                GUI.DrawTextureWithTexCoords(layoutRect, tex, new Rect(texRect.x / tex.width, texRect.y / tex.height,
                    texRect.width / tex.width, texRect.height / tex.height));

                // A mouse down inside a sprite's rect selects it; focus is cleared so that no text
                // field keeps the keyboard.
                if (Event.current.type == EventType.MouseDown && layoutRect.Contains(Event.current.mousePosition)) {
                    GUI.FocusControl(string.Empty);
                    chooseSprite(id);
                }
            }

            // The inner GUI scroll view is closed before the outer GUILayout one, in reverse order
            // of opening.
            GUI.EndScrollView();
            GUILayout.EndScrollView();

            // Returned so the caller can store the scroll state in its own field.
            return scrollPosition;
        }

        #endregion GUI panel stuff

        /// <summary>
        /// Handles the mouse events
        /// </summary>
        /// <param name="area">The rect occupied by the MenuLayout (including the tab)</param>
        protected override void HandleMouseEvents(Rect area) {
            // While Ctrl is held, the cursor position and the offset at drag start stay frozen, so
            // Ctrl-drag measures movement from the last event without Ctrl.
            if (!EditorManager.Instance.IsCtrl) {
                mousePos = Pixelation.Instance.EditorCursorPosition;
                dragTextureOffset = this.textureProcessor.textureOffset;
                if (snapToGrid) {
                    // halfSize rounds half the brush down to a multiple of 8, so moveDiff is 0 for
                    // multiples of 16 and -4 otherwise; for brush 24, halfSize is 8, moveDiff is
                    // -4 and the cursor moves 4 pixels right and up.
                    int halfSize = brushSize / 16 * 8;
                    int moveDiff = halfSize - brushSize / 2;
                    // Rounds to the nearest tile corner; with tileSize 16, x = 37 gives 37/16 =
                    // 2.31, which rounds to 2, so 32.
                    mousePos.x = Mathf.Round(mousePos.x / this.textureProcessor.tileSize) * this.textureProcessor.tileSize - moveDiff;
                    mousePos.y = Mathf.Round(mousePos.y / this.textureProcessor.tileSize) * this.textureProcessor.tileSize - moveDiff;
                }
            }

            // handle mouse wheel picking
            if (Event.current.type == EventType.MouseDown && Event.current.button == 2) {
                GUI.FocusControl(string.Empty);
                this.textureProcessor.PickSprite(mousePos);
                return;
            }

            #region Brush preview
            if (drawingMode == DrawingMode.DECAL) {
                var front = textureProcessor.textures[textureProcessor.CurrentTexture];
                this.decalBrush.transform.position = mousePos;
                this.decalBrush.sprite = front;
                this.decalBrush.gameObject.SetActive(true);
                this.textureBrush.gameObject.SetActive(false);
            }
            else {
                // The preview sits at the integer cursor position and shows the mapped texture
                // region there, shifted by the texture offset and half the brush.
                int x = (int) mousePos.x, y = (int) mousePos.y;
                this.textureBrush.transform.position = new Vector2(x, y);
                this.textureBrush.material.SetTexture("_MainTex", textureProcessor.MappedTexture);
                this.textureBrush.material.SetTextureOffset("_MainTex", new Vector2(
                    (-this.textureProcessor.textureOffset.x + x - this.brushSize / 2)
                        / this.textureProcessor.MappedTexture.width,
                    (-this.textureProcessor.textureOffset.y + y + this.brushSize / 2)
                        / this.textureProcessor.MappedTexture.height)
                );
                // The negative y scale, matched by the negative localScale, flips the preview
                // vertically.
                this.textureBrush.material.SetTextureScale("_MainTex", new Vector2(
                        (float) this.brushSize / this.textureProcessor.MappedTexture.width,
                        -(float) this.brushSize / this.textureProcessor.MappedTexture.height)
                    );
                this.textureBrush.transform.localScale = new Vector2(this.brushSize, -this.brushSize);

                this.decalBrush.gameObject.SetActive(false);
                this.textureBrush.gameObject.SetActive(true);
            }
            #endregion Brush preview

            #region handle drawing
            // Painting also continues while the camera moves with the left button held, even with
            // no mouse event.
            if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag
                || (EditorManager.Instance.IsCameraMoved && Input.GetKey(KeyCode.Mouse0))) {

                // Nothing is painted over this panel, over another menu, or while Ctrl is held for
                // offset dragging.
                if (!area.Contains(Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition)
                        && !EditorManager.Instance.IsCtrl) {

                    GUI.FocusControl(string.Empty);

                    // Only the left button paints.
                    if (Event.current.button == 0) {
                        switch (this.drawingMode) {
                            case (DrawingMode.TEXTURE):
                                this.textureProcessor.DrawLevelTexture(mousePos, brushSize / 2, drawEdges);
                                SaveUndoOnMouseUp("Texture changed.");
                                break;

                            case (DrawingMode.DECAL):
                                this.textureProcessor.DrawDecoration(mousePos);
                                SaveUndoOnMouseUp("Decal painted.");
                                break;

                            case DrawingMode.RESET_ALPHA:
                                this.textureProcessor.ResetAlpha(mousePos, brushSize / 2);
                                SaveUndoOnMouseUp("Alpha reset.");
                                break;
                        }
                    }
                }
            }
            #endregion handle drawing

            #region texture offset
            // The cursor movement since the drag began, snapped to 8 if enabled, is added to the
            // start offset and wrapped into 0..maxOffset; for example a start of 28 plus a drag of
            // 10 gives 38, which wraps to 6.
            if (EditorManager.Instance.IsCtrl && Event.current.button == 0 && Event.current.type == EventType.MouseDrag) {
                var offset = (Pixelation.Instance.EditorCursorPosition - this.mousePos);
                if (this.snapToGrid)
                    offset = MathExt.SnapToGrid((Vector3) offset, 8);
                this.textureProcessor.textureOffset.x = Mathf.Repeat((int) (this.dragTextureOffset.x + offset.x), maxOffset);
                this.textureProcessor.textureOffset.y = Mathf.Repeat((int) (this.dragTextureOffset.y + offset.y), maxOffset);
            }
            #endregion texture offset
            // Each wheel event changes the brush by 8; a positive delta y shrinks it, and the
            // result stays within 8..maxSize.
            if (Event.current.type == EventType.ScrollWheel) {
                this.brushSize = (int) Mathf.Clamp(this.brushSize - Mathf.Sign(Event.current.delta.y) * 8f, 8f, maxSize);
            }
        }
    }
}
