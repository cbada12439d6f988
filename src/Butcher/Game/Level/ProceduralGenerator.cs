/*
 * Builds a simple walled arena at runtime. GenerateArena clears the current level through the
 * LevelManager, puts a player spawner at the centre of the foreground layer, picks a texture, and
 * then calls GenerateBoundaries. That method surrounds the spawn tile with nested rectangular
 * rings of tile 0, paints level texture over each wall tile, and then rebuilds the tile map. The
 * helpers read the textureProcessor and tileSize fields, which GenerateArena sets first.
 */
using System.Collections.Generic;
using UnityEngine;
using Butcher.CameraUtils;
using Butcher.Game.Actors;

namespace Butcher.Game.Level {
    public class ProceduralGenerator : MonoBehaviour {
        #region Variables
        [SerializeField]
        private Spawn playerSpawnPrefab;
        private LevelTextureProcessor textureProcessor;
        private int tileSize;
        #endregion

        #region Methods
        public void GenerateArena(LevelManager lm) {
            Pixelation.Instance.LightEnabled = false;
            LevelIO.Clear();
            lm.CleanUp();
            lm.RemoveAllSpawners();
            lm.RemoveAllLights();
            lm.Foreground.Clear();
            lm.Background.Clear();
            lm.isGate = false;
            textureProcessor = new LevelTextureProcessor();
            // The x tile size, in pixels, is used for every tile-to-pixel conversion here and in
            // the processor.
            tileSize = textureProcessor.tileSize = (int) lm.TileMap.data.tileSize.x;

            float w = lm.Foreground.TotalWidth / 2;
            // The height is negated, so the spawn point sits at the layer's centre below the
            // origin.
            float h = -lm.Foreground.TotalHeight / 2;

            Vector2 PlayerPosition = new Vector2(w, h);

            Spawner s = lm.AddNewSpawner();
            s.transform.position = PlayerPosition;
            s.name = "Player";
            s.Prefab = playerSpawnPrefab;
            s.SetSettings(new Dictionary<string, object> { 
                { "Direction", UnityEngine.Random.Range(0, 2) == 0 ? CharacterDirection.LEFT : CharacterDirection.RIGHT }, 
                { "DefaultWeapon", WeaponName.SHOTGUN } 
            });

            List<int> filteredSprites = textureProcessor.filteredSprites["textures"];
            
            // Uses the first filtered texture; an empty list would throw here.
            textureProcessor.ChooseTexture(filteredSprites[0]);

            GenerateBoundaries(lm.TileMap, lm.Foreground, PlayerPosition, 30, 20, 4);
        
        }

        private void GenerateBoundaries(tk2dTileMap tileMap, LevelLayer layer, Vector2 position, int w, int h, int thickness) {
            int tileX, tileY;
            tileMap.GetTileAtPosition(position, out tileX, out tileY);

            tk2dRuntime.TileMap.Layer tileMapLayer = tileMap.Layers[layer.layers[0]];

            textureProcessor.visualLevelLayer = layer;

            // Each pass adds one ring, one tile further out. With w=30 and h=20, i=0 gives a 30x20
            // rectangle from tileX-15; i=1 gives 32x22 from tileX-16.
            for(int i = 0; i < thickness; i++) {
                int posX = tileX - w/2 - i;
                int posY = tileY - h/2 - i;
                int xSize = i*2;
                int mw = w + xSize;
                int mh = h + xSize;

                //Set boundries texture
                for(int x = 1; x < mw; x++) {
                    SetTile(tileMapLayer, posX + x, posY, 0);
                    SetTile(tileMapLayer, posX + x, posY + mh, 0);

                    // Converts the tile to the pixel at its centre, (tile+0.5)*tileSize, and
                    // paints a half-tile-sized brush there.
                    DrawLevelTexture((int)((posX + x + 0.5f) * tileSize), (int)((posY + 0.5f) * tileSize), tileSize / 2);
                    DrawLevelTexture((int)((posX + x + 0.5f) * tileSize), (int)((posY + mh + 0.5f) * tileSize), tileSize / 2);
                }

                for(int y = 0; y <= mh; y++) {
                    SetTile(tileMapLayer, posX, posY + y, 0);
                    SetTile(tileMapLayer, posX + mw, posY + y, 0);

                    DrawLevelTexture((int)((posX + 0.5f) * tileSize), (int)((posY + y + 0.5f) * tileSize), tileSize / 2);
                    DrawLevelTexture((int)((posX + mw + 0.5f) * tileSize), (int)((posY + y + 0.5f) * tileSize), tileSize / 2);
                }
            }

            // Applies all the queued SetTile changes to the rendered map.
            tileMap.Build();
        }

        private void DrawLevelTexture(int x, int y, int size) {
            LevelLayer layer = textureProcessor.visualLevelLayer;

            // The chunk is enabled before drawing, and y is shifted by TotalHeight into the
            // layer's coordinate space.
            layer.EnableChunk(x, y);
            textureProcessor.DrawLevelTexture(new Vector2(x, y - layer.TotalHeight), size, false);
        }

        private void SetTile(tk2dRuntime.TileMap.Layer tileMapLayer, int x, int y, int tile) {
            tileMapLayer.SetTile(x, y, tile);
            // Keeps the visual layer's copy of the tile in step with the tile map.
            textureProcessor.visualLevelLayer.UpdateTile(x, y, true);
        }
        #endregion
    }
}
