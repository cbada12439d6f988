/*
 * Paints tile ids into the level's tile map from a tile picker, with a square brush and a
 * foreground or background layer. Foreground tiles go into layer 0 or 1, chosen by the tile info's
 * intVal; background tiles go into layer 2. Left clicks or drags outside the panel stamp the
 * current tile, or erase when it is -1, over the brush square, then rebuild the level, queue an
 * undo save and schedule a delayed shadow update; Ctrl-click picks the hovered tile instead. A
 * debug button moves foreground tiles into the layer their info names.
 */
namespace Butcher.InGameEditor.Panels {
    using Butcher.CameraUtils;
    using Butcher.Core;
    using Butcher.Game.Level;

    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    using UnityShared.Common;

    /// <summary>
    /// Class used to modify a map's tilemap inside the game. A UI window is used to
    /// choose the tile to paste.
    /// </summary>
    public class TileMapPanel : EditorPanel {
        /// <summary>
        /// rangeWidth is the slider value from 1 to 5; realRangeWidth is the odd brush side length
        /// 2 * rangeWidth - 1, centred on the cursor tile.
        /// </summary>
        private int rangeWidth = 1;
        private Vector2 tileScroll = Vector2.zero;

        /// <summary>
        /// Recomputed only in DoEditorWindow, so a wheel change to rangeWidth reaches the brush
        /// when the window next draws.
        /// </summary>
        private int realRangeWidth = 1;

        /// <summary>
        /// The tile box used to pointer
        /// </summary>
        [SerializeField]
        private Transform tileBox, editedTilesBox;

        /// <summary>
        /// The currently selected tile id in the tile set
        /// </summary>
        private int currentTile = -1;

        /// <summary>
        /// The layer menu to hold ID.
        /// </summary>
        private int layerMenuID;

        /// <summary>
        /// The current tile that the mouse hovers over.
        /// </summary>
        private int hoverTile = -1, tileX, tileY;

        /// <summary>
        /// The current layer shown in the editor.
        /// </summary>
        private LevelLayer visualLevelLayer;

        /// <summary>
        /// The currently selected tile texture
        /// </summary>
        [SerializeField]
        private Texture selectedTexture, oneWayTexture;

        /// <summary>
        /// The displayed tiles
        /// </summary>
        private TileSprite[] displayedTiles;

        /// <summary>
        /// The available tilemap layers.
        /// </summary>
        private LevelLayer[] availableLayers;

        /// <summary>
        /// Returns the tab name
        /// </summary>
        /// <returns>The tab name</returns>
        public override string ToString() {
            return "Tile Maps";
        }

        /// <summary>
        /// Awake
        /// </summary>
        private void Awake() {
            layerMenuID = CommonGUI.GetNextContentID();
            // Both layers are read from LevelManager in Awake, so it must already exist by then.
            availableLayers = new LevelLayer[] { LevelManager.Instance.Foreground, LevelManager.Instance.Background };
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override void Start() {
            base.Start();

            GetAllTiles();

            // Drawing starts on the foreground layer.
            this.visualLevelLayer = LevelManager.Instance.Foreground;
        }

        /// <summary>
        /// Gets all tile prefabs in the game.
        /// </summary>
        private void GetAllTiles() {
            displayedTiles = LevelManager.Instance.TileSprites;
        }

        private int DetermineTileLayer(tk2dSpriteDefinition def) {
            // Returns 1 when the sprite definition has edge colliders, else 0.
            return def.edgeCollider2D.Length > 0 ? 1 : 0;
        }

        /// <summary>
        /// Do the editor window.
        /// </summary>
        protected override void DoEditorWindow() {
            if (GUILayout.Button("Debug tilemap"))
                DebugTileMap();

            GUILayout.BeginHorizontal();
            CommonGUI.ValueLabel("Tile Range", realRangeWidth);
            // Truncated to an int, so the slider snaps to 1..5.
            rangeWidth = (int) GUILayout.HorizontalSlider(rangeWidth, 1, 5, GUILayout.Width(70f));
            // For example, a slider value of 3 gives a 5-tile-wide brush.
            realRangeWidth = 2 * rangeWidth - 1;
            GUILayout.EndHorizontal();

            GUILayout.Label("Current tile");
            DrawTileSet();

            GUILayout.Label("Selected layer");
            DrawLayerMenu();
        }

        /// <summary>
        /// Draws all tiles in a scroll menu.
        /// </summary>
        private void DrawTileSet() {
            tileScroll = GUILayout.BeginScrollView(tileScroll, GUILayout.Height(200));

            // k runs one past the last tile: cell 0 is id -1, the eraser, and each tile sits one
            // cell later in a 4-column grid of 16-pixel cells.
            for (int k = 0; k <= displayedTiles.Length; k++) {
                int id = k - 1;
                int u = k % 4;
                int v = k / 4;
                int edgeCollidersLength = 0;

                // screen space
                var screenRect = new Rect(u * 16, v * 16, 16f, 16f);
                if (id >= 0) {
                    #region Display tile
                    // The image offset and size are doubled into screen space; the sprite's x, y,
                    // w and h are the texture coordinates.
                    var sprite = displayedTiles[id];
                    // texture space
                    var texRect = new Rect(screenRect.x + sprite.imageX * 2, screenRect.y + sprite.imageY * 2,
                    sprite.imageW * 2, sprite.imageH * 2);

                    // Invalid sprites are skipped completely, so they can be neither chosen nor
                    // highlighted.
                    if (!sprite.isValid)
                        continue;

                    // Despite its name, this holds the tile info's intVal; a value of 1 puts the
                    // one-way overlay behind the tile.
                    edgeCollidersLength = level.GetTileInfoForTileId(id).intVal;

                    if (edgeCollidersLength == 1)
                        GUI.DrawTexture(screenRect, this.oneWayTexture);

                    // draw tile
                    GUI.DrawTextureWithTexCoords(texRect, sprite.tex,
                        new Rect(sprite.x, sprite.y, sprite.w, sprite.h));
                    #endregion Display tile
                }

                // handle choosing
                if (Event.current.type == EventType.MouseDown && screenRect.Contains(Event.current.mousePosition)) {
                    // Clicking a cell makes its id current; clicking cell 0 selects the eraser.
                    GUI.FocusControl(string.Empty);
                    currentTile = id;
                }

                // draw chosen
                if (currentTile == id) {
                    // The selection frame is drawn after the tile so that it sits on top.
                    GUI.DrawTexture(screenRect, selectedTexture);
                }
            }

            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Draws the layer menu
        /// </summary>
        private void DrawLayerMenu() {
            var layer = CommonGUI.DropDown(layerMenuID, availableLayers, this.visualLevelLayer, new GUILayoutOption[0]);
            // Changing layers resets the selection to the eraser.
            if (layer != this.visualLevelLayer) {
                visualLevelLayer = layer;
                currentTile = -1;
            }
        }

        /// <summary>
        /// Debugs the tile map.
        /// </summary>
        private void DebugTileMap() {
            int errors = 0;

            for (int y = 0; y < this.level.height; y++) {
                for (int x = 0; x < this.level.width; x++) {
                    int edgeCollidersLength = this.level.GetTile(x, y, 0),
                        noCollidersLength = this.level.GetTile(x, y, 1);

                    // Cells that are empty in both foreground layers are skipped; layer 2 is never
                    // checked.
                    if (edgeCollidersLength == -1 && noCollidersLength == -1)
                        continue;

                    // The layer-0 tile wins, and trueLayer records where it was found.
                    int tile = edgeCollidersLength;
                    int trueLayer = 0;
                    if (tile == -1) {
                        tile = noCollidersLength;
                        trueLayer = 1;
                    }

                    var getLayer = this.level.GetTileInfoForTileId(tile);

                    // A cell is corrected when both layers hold a tile or the tile sits outside
                    // its info's layer; for example a layer-0 tile whose intVal is 1 is moved to
                    // layer 1 and layer 0 is cleared.
                    if ((edgeCollidersLength != -1 && noCollidersLength != -1)
                     || getLayer.intVal != trueLayer) {
                        errors++;
                        level.SetTile(x, y, getLayer.intVal, tile);
                        level.SetTile(x, y, 1 - getLayer.intVal, -1);
                    }
                }
            }

            if (errors > 0) {
                this.ShowModalMessage("Corrected " + errors + " errors.");
                // The level is rebuilt and an undo saved only when something was changed.
                level.Build();
                SaveUndoOnMouseUp("Removed errors.");
            }
            else {
                this.ShowModalMessage("No errors found.");
            }
        }

        /// <summary>
        /// Handles the mouse events
        /// </summary>
        /// <param name="area">The rect occupied by the MenuLayout (including the tab)</param>
        protected override void HandleMouseEvents(Rect area) {
            // The cursor box and any painting react only outside the panel and other menus.
            if (!area.Contains(Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition)) {
                UpdateTileCursor();

                if ((Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag)) {
                    GUI.FocusControl(string.Empty);

                    if (Event.current.button == 0) {
                        if (EditorManager.Instance.IsCtrl) {
                            // Ctrl-click copies the hovered tile, which may be -1 and so select
                            // the eraser.
                            currentTile = hoverTile;
                        }
                        else {
                            // hl is half the side; realRangeWidth 5 gives hl 2, a 5 by 5 square
                            // around the cursor tile.
                            int hl = realRangeWidth / 2;
                            bool shouldRebuild = false;
                            for (int y = tileY - hl; y <= tileY + hl; y++) {
                                for (int x = tileX - hl; x <= tileX + hl; x++) {
                                    // Brush cells outside the map are skipped.
                                    if (x >= 0 && y >= 0 && x < level.width && y < level.height) {
                                        // The eraser clears both foreground layers or layer 2, and
                                        // it refreshes and flags a rebuild for every cell inside
                                        // the map, even ones already empty.
                                        if (currentTile == -1) {
                                            if (this.visualLevelLayer == LevelManager.Instance.Foreground){
                                                if (level.GetTile(x, y, 1) != -1 || level.GetTile(x, y, 0) != -1) {
                                                    level.SetTile(x, y, 0, -1);
                                                    level.SetTile(x, y, 1, -1);
                                                }
                                                LevelManager.Instance.Foreground.UpdateTile(x, y, true);
                                            } else {
                                                if (level.GetTile(x, y, 2) != -1) {
                                                    level.SetTile(x, y, 2, -1);
                                                }
                                                LevelManager.Instance.Background.UpdateTile(x, y, true);
                                            }
                                                
                                            shouldRebuild = true;
                                        } else if (currentTile != -1) {
                                            var layer = 0;
                                            // A foreground tile goes into the layer its info
                                            // names; a background tile always goes into layer 2.
                                            if (visualLevelLayer == LevelManager.Instance.Foreground) {
                                                tk2dRuntime.TileMap.TileInfo layerInfo
                                                    = this.level.GetTileInfoForTileId(currentTile);

                                                layer = layerInfo.intVal;
                                            } else
                                                layer = 2;

                                            // Only cells that change are rewritten, so dragging
                                            // over tiles already painted causes no rebuild. Both
                                            // foreground layers are cleared first so a tile never
                                            // sits in both 0 and 1, which DebugTileMap checks.
                                            if (this.level.GetTile(x, y, layer) != currentTile) {
                                                if (visualLevelLayer == LevelManager.Instance.Foreground) {
                                                    level.SetTile(x, y, 0, -1);
                                                    level.SetTile(x, y, 1, -1);
                                                } else {
                                                    level.SetTile(x, y, 2, -1);
                                                }
                                                PutTile(x, y, layer, currentTile);
                                                this.visualLevelLayer.UpdateTile(x, y, true);
                                                shouldRebuild = true;
                                            }
                                        }
                                    }
                                }
                            }
                            // One Build per event; the shadow update is cancelled and rescheduled,
                            // so a drag gives one update 0.2 seconds after its last change.
                            if (shouldRebuild) {
                                level.Build();
                                SaveUndoOnMouseUp("Tile map changed.");
                                this.CancelInvoke("DelayUpdateLights");
                                this.Invoke("DelayUpdateLights", 0.2f);
                            }
                        }
                    }
                }
            }

            if (Event.current.type == EventType.ScrollWheel) {
                // Each wheel event changes rangeWidth by 1 within 1..5.
                this.rangeWidth = (int) Mathf.Clamp(this.rangeWidth - Mathf.Sign(Event.current.delta.y), 1f, 5f);
            }
        }

        /// <summary>
        /// Forces a light update after a small delay. Otherwise the doll's mesh doesn't update on time.
        /// </summary>
        private void DelayUpdateLights() {
            // Sends the shadow update message with no argument.
            Utils.SendMessageToAll("OnForceShadowUpdate", null);
        }

        /// <summary>
        /// Puts a tile into the level.
        /// </summary>
        /// <param name="x">The tile column</param>
        /// <param name="y">The tile row</param>
        /// <param name="layer">The layer to use</param>
        /// <param name="tile">The tile id to use</param>
        private void PutTile(int x, int y, int layer, int tile) {
            level.SetTile(x, y, layer, tile);
        }

        /// <summary>
        /// Updates the tile preview visual
        /// </summary>
        private void UpdateTileCursor() {
            // The tile coordinates may fall outside the map and are checked below.
            level.GetTileAtPosition(Pixelation.Instance.EditorCursorPosition, out tileX, out tileY);

            if (tileX >= 0 && tileY >= 0 && tileX < level.width && tileY < level.height) {
                this.hoverTile = -1;
                if (this.visualLevelLayer == LevelManager.Instance.Foreground) {
                    // For the foreground, the hover looks at layer 0 and falls back to layer 1.
                    for (int k = 0; k < 2 && this.hoverTile == -1; k++)
                        this.hoverTile = level.GetTile(tileX, tileY, k);
                } else {
                    this.hoverTile = level.GetTile(tileX, tileY, 2);
                }

                // Sets the cursor box 8 units above the tile position; outside the map it follows
                // the raw cursor.
                tileBox.position = level.GetTilePosition(tileX, tileY) + Vector3.up * 8f;
            } else {
                tileBox.position = Pixelation.Instance.EditorCursorPosition;
            }

            // The range box shifts 8 units left and up per half width and scales to the brush
            // side; range 3 gives a shift of (-8, +8) and a scale of 3.
            editedTilesBox.position = this.tileBox.position - new Vector3(8 * (this.realRangeWidth / 2), -8 * (this.realRangeWidth / 2));
            editedTilesBox.localScale = new Vector3(this.realRangeWidth, this.realRangeWidth, 1);
        }
    }
}
