/*
 * Lets the editor select a grid-aligned rectangle of the level and then move it elsewhere or
 * delete it. Clicks build the selection in world units snapped to GridStep. Move and Remove
 * convert the selection to tile rows and columns of the tile map and to pixel ranges of the
 * background and foreground layers. They then shift or clear the tiles, pixels, lights, waypoints
 * and spawners inside it. Remove can also comment out lines of the level's script source that name
 * the removed spawners, and both operations end by dropping the selection and returning to the
 * idle mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.AI;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.InGameEditor.Panels
{
    public class RefactoringPanel : EditorPanel
    {
        /// <summary>
        /// NONE handles selection clicks and shows the menu; MOVE waits for one click that places
        /// the selected area.
        /// </summary>
        private enum RefactoringMode
        {
            NONE,
            MOVE
        }

        /// <summary>
        /// World units per tile. It is used for snapping, for converting world positions to tile
        /// indices and tiles to pixel ranges, and for scaling the preview sprites.
        /// </summary>
        private const int GridStep = 8;

        [SerializeField]
        private SpriteRenderer selection;

        [SerializeField]
        private SpriteRenderer target;

        /// <summary>
        /// Selection corners in world units, snapped to GridStep. The code expects selectStart at
        /// the upper left and selectEnd at the lower right, with world y falling downward.
        /// </summary>
        private Vector2 selectStart;
        private Vector2 selectEnd;
        /// <summary>
        /// selected means a rectangle exists; selectSecond means its second corner still follows
        /// the cursor.
        /// </summary>
        private bool selected = false;
        private bool selectSecond = false;
        private RefactoringMode mode = RefactoringMode.NONE;

        override public string ToString()
        {
            return "Refactoring";
        }

        /// <summary>
        /// Each time the panel is enabled it starts with no selection and in the idle mode.
        /// </summary>
        private void OnEnable()
        {
            selected = false;
            selectSecond = false;
            mode = RefactoringMode.NONE;
        }

        protected override void DoEditorWindow()
        {
            switch (mode)
            {
                case RefactoringMode.NONE:
                    GeneralMenu();
                    break;
                case RefactoringMode.MOVE:
                    GUILayout.Label("LMB - move area to that position");
                    break;
            }
        }

        private void GeneralMenu()
        {
            // The source path is editable only inside Unity, the same condition under which
            // TryToCorrectSourceCode does anything.
            if (GameManager.IsInsideUnity())
            {
                GUILayout.Label("Script folder path:");
                Config.scriptDLLSourcePath.Value = GUILayout.TextField(Config.scriptDLLSourcePath.Value);
            }

            if (!selected)
            {
                GUILayout.Label("LMB - select area (point 1)");
            }
            else if (selectSecond)
            {
                GUILayout.Label("LMB - select area (point 2)");
            }
            else
            {
                // Move and Remove are offered only once both corners are fixed.
                if (GUILayout.Button("Move"))
                {
                    mode = RefactoringMode.MOVE;
                }

                if (GUILayout.Button("Remove"))
                {
                    // Removal runs only after the user confirms in a modal.
                    ShowModalQuestion("Are you sure you want to remove that part?", "Yes", "No", Remove);
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            // Sprite visibility follows the selection flag each frame.
            selection.enabled = selected;

            if (selected)
            {
                if (selectSecond)
                {
                    // While the second corner is open it tracks the snapped cursor, so the preview
                    // grows live.
                    selectEnd = MathExt.SnapToGrid(Pixelation.Instance.EditorCursorPosition, GridStep);
                }

                selection.transform.position = selectStart;
                // Scale is the size in grid cells, with height measured downward. Example: start
                // (16, 64) and end (48, 40) give a scale of (4, 3, 1).
                selection.transform.localScale = new Vector3(selectEnd.x - selectStart.x, selectStart.y - selectEnd.y, GridStep) / GridStep;
            }

            if (mode == RefactoringMode.MOVE)
            {
                target.enabled = true;
                // The target preview is anchored at the snapped cursor with the same size, which
                // is where Move will put selectStart.
                target.transform.position = MathExt.SnapToGrid(Pixelation.Instance.EditorCursorPosition, GridStep);
                target.transform.localScale = new Vector3(selectEnd.x - selectStart.x, selectStart.y - selectEnd.y, GridStep) / GridStep;
            }
            else
            {
                target.enabled = false;
            }
        }

        protected override void HandleMouseEvents(Rect area)
        {
            switch (mode)
            {
                case RefactoringMode.NONE:
                    Select();
                    break;
                case RefactoringMode.MOVE:
                    Move();
                    break;
            }
        }

        /// <summary>
        /// Click cycle: the first press sets both corners to the snapped cursor and opens the
        /// second corner, the second press closes it, and the third press drops the selection. A
        /// mouse release while a rectangle exists sets selectEnd to the snapped cursor again, so
        /// press, drag and release also sizes the area.
        /// </summary>
        private void Select()
        {
            if (Event.current.type == EventType.MouseDown)
            {
                GUI.FocusControl(string.Empty);
                if (!selected)
                {
                    selectEnd = selectStart = MathExt.SnapToGrid(Pixelation.Instance.EditorCursorPosition, GridStep);
                    selected = true;
                    selectSecond = true;
                }
                else if (selectSecond)
                {
                    selectSecond = false;
                }
                else
                {
                    selected = false;
                }
            }
            else if (selected && Event.current.type == EventType.MouseUp)
            {
                selectEnd = MathExt.SnapToGrid(Pixelation.Instance.EditorCursorPosition, GridStep);
            }
        }

        /// <summary>
        /// Clears tiles and layer pixels in the selected range, then destroys lights, removes
        /// waypoints from the waypoint groups and removes spawners whose positions fall inside the
        /// box. Spawner names are gathered before removal so the follow-up question can pass them
        /// to the script refactoring.
        /// </summary>
        private void Remove()
        {
            tk2dTileMap tileMap = LevelManager.Instance.TileMap;

            int xFrom, yFrom, xTo, yTo;
            GetRanges(tileMap, out xFrom, out yFrom, out xTo, out yTo);

            // Only the background and foreground pixel layers are cleared.
            LevelLayer[] levelLayers = new LevelLayer[] { LevelManager.Instance.Background, LevelManager.Instance.Foreground };

            RemoveEverything(tileMap, levelLayers, xFrom, yFrom, xTo, yTo);
            SaveUndoOnGUIEnd("Removed part of the level.");

            mode = RefactoringMode.NONE;
            selected = false;

            var lights = SelectLights();
            for (int i = 0; i < lights.Count; ++i)
            {
                GameObject.Destroy(lights[i].gameObject);
            }

            var waypoints = SelectWaypoints();
            // RemoveWaypoint is called with every value of GroupType for each waypoint.
            var waypointGroups = Enum.GetValues(typeof(WaypointManager.GroupType)).Cast<WaypointManager.GroupType>().ToArray();
            for (int i = 0; i < waypoints.Count; ++i)
            {
                for (int g = 0; g < waypointGroups.Length; ++g)
                {
                    WaypointManager.Current.RemoveWaypoint(waypointGroups[g], waypoints[i]);
                }
            }

            var moveSpawners = SelectSpawners();
            string[] moveSpawnerNames = new string[moveSpawners.Count];
            for (int i = 0; i < moveSpawners.Count; ++i)
            {
                var sp = moveSpawners[i];
                moveSpawnerNames[i] = sp.name;
                LevelManager.Instance.RemoveSpawner(sp);
            }

            ShowModalQuestion("Can I try to refactor the level script?", "Yes", "No", () => TryToCorrectSourceCode(moveSpawnerNames));
        }

        /// <summary>
        /// Does nothing unless running inside Unity with a non-empty script folder. Every file
        /// under that folder, at any depth, named after the level's script plus .cs is rewritten.
        /// No match, or any exception from the search or the rewrite, ends in an error modal
        /// instead of propagating.
        /// </summary>
        private void TryToCorrectSourceCode(string[] names)
        {
            if (!GameManager.IsInsideUnity())
            {
                return;
            }

            // Find affected script file.
            string scriptFolder = Config.scriptDLLSourcePath.Value;
            string scriptName = ScriptRunner.GetScriptName(LevelIO.LevelName);
            if (scriptFolder.Length > 0)
            {
                try
                {
                    string[] matchingFiles = Directory.GetFiles(scriptFolder, scriptName + ".cs", SearchOption.AllDirectories);

                    if (matchingFiles.Length > 0)
                    {
                        for (int i = 0; i < matchingFiles.Length; ++i)
                        {
                            RefactorSourcefile(names, matchingFiles[i]);
                        }
                    }
                    else
                    {
                        throw new Exception("File not found: " + scriptName + ".cs");
                    }
                }
                catch (Exception e)
                {
                    ShowModalError("Could not refactor source: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Comments out every line that names any of the given identifiers as a whole word. With no
        /// names it returns before touching the file. The original is first copied to a .bak file,
        /// replacing any earlier one, and is then recreated from scratch while the copy is read, so
        /// the .bak keeps the text as it was before the edit.
        /// </summary>
        private void RefactorSourcefile(string[] names, string fileName)
        {
            Debug.Log("Refactoring " + fileName);
            if (names.Length == 0)
            {
                return;
            }
            names = (string[])names.Clone();
            for (int i = 0; i < names.Length; ++i)
            {
                // Escaping makes each name match literally; the caller's array is left as it was.
                names[i] = Regex.Escape(names[i]);
            }
            File.Copy(fileName, fileName + ".bak", true);

            using (var input = File.Open(fileName + ".bak", FileMode.Open))
            {
                using (var output = File.Open(fileName, FileMode.Create))
                {
                    StreamReader reader = new StreamReader(input);
                    StreamWriter writer = new StreamWriter(output);
                    Regex r = new Regex(@"\b(?:" + string.Join("|", names) + @")\b", RegexOptions.Compiled);
                    string line = string.Empty;
                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        if (r.IsMatch(line))
                        {
                            Debug.Log("Affected line: " + line);
                            line = "/*" + line + "*/";
                        }
                        writer.WriteLine(line);
                    }
                    // The writer is not disposed itself, only its stream, so this flush is what
                    // pushes buffered lines into the file.
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// One press moves the selection so that selectStart lands on the snapped cursor. Objects
        /// move before tiles, and spawners get MoveStaticSpawner only after everything has moved.
        /// </summary>
        private void Move()
        {
            if (Event.current.type == EventType.MouseDown)
            {
                GUI.FocusControl(string.Empty);

                Vector2 targetPosition = MathExt.SnapToGrid(Pixelation.Instance.EditorCursorPosition, GridStep);
                var moveSpawners = SelectSpawners();
                MoveObjectsTo(moveSpawners, targetPosition);
                MoveObjectsTo(SelectLights(), targetPosition);
                MoveObjectsTo(SelectWaypoints(), targetPosition);
                MoveTiles(targetPosition, true);

                for (int i = 0; i < moveSpawners.Count; ++i)
                {
                    moveSpawners[i].MoveStaticSpawner();
                }

                SaveUndoOnGUIEnd("Moved part of the level.");
                mode = RefactoringMode.NONE;
                selected = false;
            }
        }

        private List<Spawner> SelectSpawners()
        {
            return SelectInBox(LevelManager.Instance.SpawnerList);
        }

        private List<Light2D> SelectLights()
        {
            return SelectInBox(LevelManager.Instance.Lights);
        }

        private List<Waypoint> SelectWaypoints()
        {
            return SelectInBox(WaypointManager.Current.AllWaypointsList);
        }

        /// <summary>
        /// Builds a Rect from selectStart.x to selectEnd.x and from selectEnd.y up to
        /// selectStart.y, matching the upper-left to lower-right convention. It keeps non-null
        /// elements whose position lies inside, testing only x and y.
        /// </summary>
        private List<T> SelectInBox<T>(ICollection<T> input) where T : MonoBehaviour
        {
            Rect box = new Rect(selectStart.x, selectEnd.y, selectEnd.x - selectStart.x, selectStart.y - selectEnd.y);
            List<T> result = new List<T>();

            foreach (var el in input)
            {
                if (el != null && box.Contains(el.transform.position))
                {
                    result.Add(el);
                }
            }

            return result;
        }

        /// <summary>
        /// Moves or copies the selected tiles and pixels by the whole-tile distance from
        /// selectStart to targetPosition. Everything is copied before anything is cleared, so
        /// overlapping source and destination paste the original content. With removeOld the source
        /// is cleared before pasting, so pasted data survives where the two overlap.
        /// </summary>
        private void MoveTiles(Vector2 targetPosition, bool removeOld)
        {
            tk2dTileMap tileMap = LevelManager.Instance.TileMap;

            // The cast applies to the world difference, then integer division gives whole tiles.
            // Example: target x 48 and start x 16 give a shift of 4 tiles.
            int tileXShift = (int)(targetPosition.x - selectStart.x) / GridStep;
            int tileYShift = (int)(targetPosition.y - selectStart.y) / GridStep;

            int xFrom, yFrom, xTo, yTo;
            GetRanges(tileMap, out xFrom, out yFrom, out xTo, out yTo);

            // Shifting, clamping to the map, shifting back and clamping again trims the source
            // range to the part whose destination fits the map. Example: width 100, xFrom 90, xTo
            // 98 and a shift of 5 give a destination of 95 to 99 (103 clamped), which shifts back
            // to 90 to 94, so columns past 94 are dropped.
            int xFromTo = Mathf.Clamp(xFrom + tileXShift, 0, tileMap.width - 1);
            int yFromTo = Mathf.Clamp(yFrom + tileYShift, 0, tileMap.height - 1);
            int xToTo = Mathf.Clamp(xTo + tileXShift, 0, tileMap.width - 1);
            int yToTo = Mathf.Clamp(yTo + tileYShift, 0, tileMap.height - 1);

            xFromTo = Mathf.Clamp(xFromTo - tileXShift, 0, tileMap.width - 1);
            yFromTo = Mathf.Clamp(yFromTo - tileYShift, 0, tileMap.height - 1);
            xToTo = Mathf.Clamp(xToTo - tileXShift, 0, tileMap.width - 1);
            yToTo = Mathf.Clamp(yToTo - tileYShift, 0, tileMap.height - 1);

            // Nothing is moved if the trimmed range has no width or no height.
            if (xFromTo == xToTo || yFromTo == yToTo)
            {
                return;
            }

            // Swap coordinates if they wrong
            if (xFrom > xTo)
            {
                Utils.Swap(ref xFrom, ref xTo);
            }
            // Rows are kept descending: yFrom is the upper corner and the larger index, and the
            // loops below walk y downward from it.
            if (yTo > yFrom)
            {
                Utils.Swap(ref yFrom, ref yTo);
            }
            if (xFromTo > xToTo)
            {
                Utils.Swap(ref xFromTo, ref xToTo);
            }
            if (yToTo > yFromTo)
            {
                Utils.Swap(ref yFromTo, ref yToTo);
            }

            // pixelFrom and pixelFromTo are the x start and end, pixelTo and pixelToTo the y start
            // and end. Adding GridStep - 1 puts each y bound on the top pixel of its tile row, and
            // rows are walked over (pixelToTo, pixelTo]. Example: tile rows 97 down to 94 give 783
            // down to 759 exclusive, which covers pixels 760 to 783, the rows 95 to 97.
            int pixelFrom = xFromTo * GridStep;
            int pixelTo = yFromTo * GridStep + GridStep - 1;
            int pixelFromTo = xToTo * GridStep;
            int pixelToTo = yToTo * GridStep + GridStep - 1;

            int pixelXShift = tileXShift * GridStep;
            int pixelYShift = tileYShift * GridStep;

            var levelLayers = new LevelLayer[]
            {
                LevelManager.Instance.Background,
                LevelManager.Instance.Foreground
            };

            // Copy tiles
            int[,,] tilesCopy = GetTilesCopy(xFromTo, yFromTo, xToTo, yToTo);

            // Copy pixels
            Color32[,,] pixelsCopy = GetPixelsCopy(pixelFrom, pixelTo, pixelFromTo, pixelToTo, levelLayers);

            // Clearing uses the untrimmed source ranges, after both copies exist.
            if (removeOld)
            {
                RemoveEverything(tileMap, levelLayers, xFrom, yFrom, xTo, yTo);
            }

            // Paste tiles
            PutTilesCopy(tileMap, tileXShift, tileYShift, xFromTo, yFromTo, xToTo, yToTo, tilesCopy);

            // Paste pixels
            PutPixelsCopy(pixelFrom, pixelTo, pixelFromTo, pixelToTo, pixelXShift, pixelYShift, levelLayers, pixelsCopy);

            // Rebuilds the tile map so the tile edits show, then sends OnForceShadowUpdate to
            // every listener.
            tileMap.Build();

            Utils.SendMessageToAll("OnForceShadowUpdate", null);
        }

        /// <summary>
        /// Turns the selection corners into tile indices clamped to the map. Columns are x /
        /// GridStep; rows add height - 1, so world y 0 is the last row and lower world y gives
        /// lower rows. Example: height 100 and selectStart.y -16 give row 97.
        /// </summary>
        private void GetRanges(tk2dTileMap tileMap, out int origFromX, out int origFromY, out int origToX, out int origToY)
        {
            origFromX = Mathf.Clamp((int)selectStart.x / GridStep, 0, tileMap.width - 1);
            origFromY = Mathf.Clamp((int)selectStart.y / GridStep + tileMap.height - 1, 0, tileMap.height - 1);
            origToX = Mathf.Clamp((int)selectEnd.x / GridStep, 0, tileMap.width - 1);
            origToY = Mathf.Clamp((int)selectEnd.y / GridStep + tileMap.height - 1, 0, tileMap.height - 1);
        }

        /// <summary>
        /// Copies the tiles of every tile-map layer for columns [fromX, toX) and rows (toY, fromY],
        /// with index [l, x, y] offset by fromX and toY + 1. Example: fromY 97 and toY 94 give a
        /// height of 3 and rows 95 to 97.
        /// </summary>
        private static int[,,] GetTilesCopy(int fromX, int fromY, int toX, int toY)
        {
            tk2dTileMap tileMap = LevelManager.Instance.TileMap;
            int width = toX - fromX;
            int height = fromY - toY;

            tk2dRuntime.TileMap.Layer[] layers = tileMap.Layers;
            int[,,] tilesCopy = new int[layers.Length, width, height];

            for (int l = 0; l < layers.Length; ++l)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        int tile = layers[l].GetTile(x + fromX, y + toY + 1);
                        tilesCopy[l, x, y] = tile;
                    }
                }
            }

            return tilesCopy;
        }

        /// <summary>
        /// Same layout as GetTilesCopy, but per pixel of each level layer, for columns [fromX, toX)
        /// and rows (toY, fromY].
        /// </summary>
        private static Color32[,,] GetPixelsCopy(int fromX, int fromY, int toX, int toY, LevelLayer[] levelLayers)
        {
            int width = toX - fromX;
            int height = fromY - toY;
            Color32[,,] pixelsCopy = new Color32[levelLayers.Length, width, height];

            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    for (int i = 0; i < levelLayers.Length; ++i)
                    {
                        LevelLayer layer = levelLayers[i];
                        Color32 c = layer.GetPixelLierally(x + fromX, y + toY + 1);
                        pixelsCopy[i, x, y] = c;
                    }
                }
            }

            return pixelsCopy;
        }

        /// <summary>
        /// Sets every tile in columns [fromX, toX) and rows (toY, fromY] to -1 on all tile-map
        /// layers. It then writes each layer's default colour with alpha 0 over the matching
        /// pixels, using the same pixel bounds as MoveTiles.
        /// </summary>
        private static void RemoveEverything(tk2dTileMap tileMap, LevelLayer[] levelLayers, int fromX, int fromY, int toX, int toY)
        {
            // Remove all tiles
            tk2dRuntime.TileMap.Layer[] layers = tileMap.Layers;
            for (int x = fromX; x < toX; ++x)
            {
                for (int y = fromY; y > toY; --y)
                {
                    for (int l = 0; l < layers.Length; ++l)
                    {
                        layers[l].SetTile(x, y, -1);
                    }
                }
            }

            // Clear all pixels in the tiles (Tiles with pixel data are unaffected by tile removal)
            int pixelFrom = fromX * GridStep;
            int pixelTo = fromY * GridStep + GridStep - 1;
            int pixelFromTo = toX * GridStep;
            int pixelToTo = toY * GridStep + GridStep - 1;

            for (int x = pixelFrom; x < pixelFromTo; ++x)
            {
                for (int y = pixelTo; y > pixelToTo; --y)
                {
                    for (int l = 0; l < levelLayers.Length; ++l)
                    {
                        LevelLayer layer = levelLayers[l];
                        Color32 c = layer.DefaultColor;
                        c.a = 0;
                        layer.PutPixelLiterally(x, y, c);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the copied tiles back over the same range moved by the tile shift. The copy index
        /// mirrors GetTilesCopy, so row fromY reads index fromY - toY - 1.
        /// </summary>
        private static void PutTilesCopy(tk2dTileMap tileMap, int tileXShift, int tileYShift, int fromX, int fromY, int toX, int toY, int[,,] tilesCopy)
        {
            tk2dRuntime.TileMap.Layer[] layers = tileMap.Layers;
            for (int x = fromX; x < toX; ++x)
            {
                for (int y = fromY; y > toY; --y)
                {
                    for (int l = 0; l < layers.Length; ++l)
                    {
                        layers[l].SetTile(x + tileXShift, y + tileYShift, tilesCopy[l, x - fromX, y - toY - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Each layer first gets EnableChunks on the destination rectangle, whose origin is its
        /// lower edge (top y plus shift minus height). Pixels are then put at their source position
        /// plus the pixel shift, reading the copy with the offsets GetPixelsCopy used.
        /// </summary>
        private static void PutPixelsCopy(int pixelFromX, int pixelFromY, int pixelToX, int pixelToY, int pixelXShift, int pixelYShift, LevelLayer[] levelLayers, Color32[,,] pixelsCopy)
        {
            int width = pixelToX - pixelFromX;
            int height = pixelFromY - pixelToY;
            for (int l = 0; l < levelLayers.Length; ++l)
            {
                LevelLayer layer = levelLayers[l];
                layer.EnableChunks(pixelFromX + pixelXShift, pixelFromY + pixelYShift - height, width, height);
            }

            for (int x = pixelFromX; x < pixelToX; ++x)
            {
                for (int y = pixelFromY; y > pixelToY; --y)
                {
                    for (int l = 0; l < levelLayers.Length; ++l)
                    {
                        LevelLayer layer = levelLayers[l];
                        layer.PutPixelLiterally(x + pixelXShift, y + pixelYShift, pixelsCopy[l, x - pixelFromX, y - pixelToY - 1]);
                    }
                }
            }
        }

        private bool InTileMap(tk2dTileMap tm, int x, int y)
        {
            return x >= 0 && y >= 0 && x < tm.width && y < tm.height;
        }

        /// <summary>
        /// Moves each element by targetPosition - selectStart and keeps z, since the Vector2
        /// difference converts with z 0. MovedBy receives shift, which is selectStart -
        /// targetPosition. Example: start (16, -16) and target (48, -32) give a shift of (-32, 16)
        /// and move objects by (32, -16).
        /// </summary>
        private void MoveObjectsTo<T>(ICollection<T> input, Vector2 targetPosition) where T : MonoBehaviour
        {
            Vector3 shift = selectStart - targetPosition;
            foreach (var el in input)
            {
                el.transform.position -= shift;
                el.SendMessage("MovedBy", (Vector2)shift, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
