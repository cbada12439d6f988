/*
 * Loads level texture sprites grouped by name prefix and paints them into a LevelLayer pixel by
 * pixel. The sprite picked with ChooseTexture is copied into a colour buffer, and DrawLevelTexture
 * brushes it across a square area shaped by a blending function; it wraps texture coordinates and
 * can limit drawing to obstacle edges. On those edges, GetEdgeNormal and IsEdge read the layer's
 * obstacle mask, and the normal picks one of several frames from the current outline sprite. The
 * constructor must load resources before choosing texture 0, and visualLevelLayer must be assigned
 * before any drawing or picking call.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Butcher.Game.Level
{
    public class LevelTextureProcessor

    {
        /// <summary>
        /// Prefixes tested in this order: a sprite goes into the first group whose prefix its name
        /// starts with, and sprites matching none are not loaded into textures at all.
        /// </summary>
        public static readonly string[] filters = new[] { "textures", "stairs", "city", "decals", "outdoor", "lamps", "door_and_windows", "outline" , "key_area" };

        public static Blending BoxBlending;
        public static Blending OrganicBlending;

        public static readonly Blending[] blendings;


        /// <summary>
        /// Takes a brush-relative position scaled to roughly [-1, 1) plus the brush size, and
        /// returns a weight. DrawLevelTexture paints a pixel only when the weight is at least 1.
        /// </summary>
        public delegate float BlendingFunc(Vector2 pos, float size);

        public class Blending
        {
            public string name;
            public BlendingFunc func;
            public override string ToString()
            {
                return name;
            }
        }

        private delegate void ChooseSprite(int id);

        /// <summary>
        /// Maps each prefix to indices into textures, not into the raw resource list.
        /// </summary>
        public Dictionary<string, List<int>> filteredSprites = new Dictionary<string, List<int>>();
        
       public Sprite[] textures;
       public Rect[] textureLayout;
        Color32[] textureColors;
        private int currentOutline;
        private int currentTexture;
        public LevelLayer visualLevelLayer;        
        public Vector2 textureOffset;

        public int edgeSize = 8;
        /// <summary>
        /// Added to and subtracted from the x texture offset in DrawLevelTexture's wrap
        /// computation.
        /// </summary>
        private const int maxOffset = 32;
        public Blending currentBlending;

        private Texture2D mappedTexture;
        public bool drawOnlyEdgesLighting = false;
        public bool canDrawEdgesLighting = true;
        public int tileSize = 8;
        LayerMask obstacleMask;

        static LevelTextureProcessor()
        {
            BoxBlending = new Blending()
            {
                name = "Box",
                func = (pos, size) => 1f
            };

            OrganicBlending = new Blending()
            {
                name = "Organic",
                func = (pos, size) => Mathf.Clamp01(1 - pos.magnitude) + 0.5f * UnityEngine.Random.value > 0.5f ? 1 : 0
            };

            blendings = new Blending[]{BoxBlending, OrganicBlending};
        }


        public LevelTextureProcessor()
        {
            LoadResources();
            currentBlending = blendings[0];
            ChooseTexture(0);
            // Resources must be loaded first, because ChooseTexture(0) reads textures[0].
            obstacleMask = GameManager.levelObstacleMask;
        }

        public int CurrentTexture
        {
            get { return currentTexture; }
        }

        public int CurrentOutline
        {
            get { return currentOutline; }
        }

        public Texture2D MappedTexture
        {
            get { return mappedTexture; }
        }
        

        void LoadResources()
        {
            var allSprites = Resources.LoadAll<Sprite>("Textures/LevelTextures");
            var spriteList = new List<Sprite>();

            for (int i=0; i < allSprites.Length; ++i)
            {
                var sprite = allSprites[i];

                for (int ii=0; ii < filters.Length; ++ii)
                {
                    string filter = filters[ii];
                    if (sprite.name.StartsWith(filter))
                    {
                        List<int> list;
                        if (!filteredSprites.TryGetValue(filter, out list))
                        {
                            list = new List<int>();
                            filteredSprites[filter] = list;
                        }
                        list.Add(spriteList.Count);
                        spriteList.Add(sprite);
                        break;
                    }
                }                
            }

            textures = spriteList.ToArray();
            textureLayout = new Rect[textures.Length];
            // Starts on the first outline sprite. The dictionary indexer throws if no sprite name
            // starts with "outline".
            currentOutline = filteredSprites["outline"][0];
        }

        public void ChooseOutline(int tex)
        {
            currentOutline = tex;
        }

        /// <summary>
        /// Copies the sprite's atlas region into textureColors, which DrawLevelTexture and
        /// DrawDecoration read. It also rebuilds mappedTexture as a repeating standalone texture
        /// and destroys the previous one first.
        /// </summary>
        public void ChooseTexture(int tex)
        {
            var texRect = textures[tex].textureRect;
            var colors = textures[tex].texture.GetPixels((int)texRect.x, (int)texRect.y, (int)texRect.width, (int)texRect.height);
            textureColors = new Color32[colors.Length];
            for (int i=0; i < colors.Length; ++i)
                textureColors[i] = colors[i];

            if (mappedTexture != null)
                UnityEngine.Object.Destroy(mappedTexture);
            mappedTexture = new Texture2D((int)texRect.width, (int)texRect.height, TextureFormat.RGBA32, false);
            mappedTexture.wrapMode = TextureWrapMode.Repeat;
            mappedTexture.SetPixels32(textureColors);
            mappedTexture.Apply();

            currentTexture = tex;
        }

        /// <summary>
        /// Lays the given sprites out left to right with margin gaps and stores each cell in
        /// textureLayout. It starts a new row when the next x plus this item's width exceeds
        /// maxWidth, and returns a rect whose y is the total height including a trailing margin.
        /// </summary>
        public Rect ComputeTextureGridLayout(List<int> spriteIDs, float margin, float maxWidth)
        {
            float height = 0;
            var layout = new Rect(0, 0, 32, 32);
            for (int i=0; i < spriteIDs.Count; ++i)
            {
                var id = spriteIDs[i];

                var texture = textures[id];
                var texRect = texture.textureRect;
                // Small sprites are scaled up toward 64 px, at most 3×: width 16 gives ceil(4) =
                // 4, clamped to 3 (48 px); width 32 gives 2 (64 px); width 100 gives 1.
                int scale = Mathf.Clamp(Mathf.CeilToInt(64 / texRect.width), 1, 3);
                layout.width = texRect.width * scale;
                layout.height = texRect.height * scale;

                textureLayout[id] = layout;
                layout.x += layout.width + margin;

                if (layout.height > height)
                    height = layout.height;
                
                if (layout.x + layout.width > maxWidth)
                {
                    layout.x = 0;
                    layout.y += height + margin;
                    height = 0;
                }
                
            }

            layout.y += height + margin;

            return layout;
        }

        public void PickSprite(Vector2 mousePos)
        {
            int mouseX;
            int mouseY;
            // Converts the mouse position to the layer's pixel coordinates, shifting y by the
            // layer's total height. The first sprite whose atlas rect contains that point becomes
            // the current texture.
            visualLevelLayer.GetPixelCoords((int)mousePos.x, (int)mousePos.y + visualLevelLayer.TotalHeight, out mouseX, out mouseY);
            var mouse = new Vector2(mouseX, mouseY);
            for (int i = 0; i < textures.Length; ++i)
            {
                var texture = textures[i];
                var texRect = texture.textureRect;

                if (texRect.Contains(mouse))
                {
                    ChooseTexture(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Paints a 2·size square centred on position. Each pixel passes the blending test, then
        /// samples the current texture with wraparound, and skips transparent texels. With
        /// drawEdges set, only pixels near open space are drawn, and pixels on a boundary take
        /// their colour from the outline sprite instead.
        /// </summary>
        public void DrawLevelTexture(Vector2 position, int size, bool drawEdges)
        {
            var tex = textures[currentTexture];
            var textureBlend = textures[currentOutline];
            var texRect = tex.textureRect;
            var blendRect = textureBlend.textureRect;

            int startX = (int)position.x, startY = (int)position.y;
            var texX = 0;
            var texY = 0;
            var texWidth = (int)texRect.width;
            int texHeight;
            var point = new Vector2();
            var posVec = new Vector2(startX, startY);
            var mul = 1f / size;
            var isPixel = true;

            for (int x = -size; x < size; ++x)
            {
                for (int y = -size; y < size; ++y)
                {
                    point.x = x;
                    point.y = y;
                    if (currentBlending.func(point * mul, size) < 1)
                    {
                        continue;
                    }

   
                    int texLeft = (int)texRect.x, texBottom = (int)texRect.y;
                    texHeight = (int) texRect.height;
                    texX = (Mathf.Abs((x + startX) - (int) (textureOffset.x - maxOffset) - maxOffset)) % texWidth;
                    texY = (Mathf.Abs((y + startY) - (int)(textureOffset.y - 1)) % texHeight);
                    // textureColors rows run bottom-up, so texY is flipped with texHeight - texY -
                    // 1 to read the matching texel.
                    isPixel = textureColors[texX + (texHeight - texY - 1) * texWidth].a > 0;

                    if (drawEdges)
                    {
                        isPixel = isPixel && IsEdge(point + posVec);
                        
                        var normal = GetEdgeNormal(point + posVec);

                        if (canDrawEdgesLighting && (normal.x != 0 || normal.y != 0))
                        {
                            texX = Mathf.Abs((x + startX)) % (int)blendRect.width;
                            texY = Mathf.Abs((y + startY) + 1) % (int) blendRect.height;
                            texLeft = (int) blendRect.x;
                            texBottom = (int) blendRect.y;
                            texHeight = (int) blendRect.height;

                            // Maps the normal's angle to a frame index from 0 to 8, which picks a
                            // horizontal frame of the outline sprite. For example, (1, 0) gives 4,
                            // (0, 1) gives round(0.75·8) = 6, and (-1, 0) gives 8.
                            var index = Mathf.RoundToInt(8 * (Mathf.Atan2(normal.y, normal.x)/(2 * Mathf.PI) + 0.5f));
                            texX += (int) blendRect.width*index;
                        }
                        else
                        {
                            // Here the pixel is not on an obstacle boundary, so it is dropped when
                            // only edge lighting is wanted.
                            if (drawOnlyEdgesLighting)
                                isPixel = false;
                        }                    
                    }

                    if (isPixel)
                        visualLevelLayer.PutPixel(point + posVec, texLeft + texX, texBottom + texHeight - 1 - texY);
                }
            }
        }

        public void DrawDecoration(Vector2 position)
        {
            var tex = textures[currentTexture];
            var width = (int)tex.textureRect.width;
            var height = (int)tex.textureRect.height;
            // Half the sprite size, rounded down. For a 10×6 sprite, chunks are enabled from (x, y
            // - 6) over 10×6, and the sprite is drawn at position + (5, -3).
            var off = new Vector2(width/2, height/2);
            visualLevelLayer.EnableChunks(new Vector2(position.x, position.y - height), off * 2);            
            off.y -= height;
            visualLevelLayer.DrawSprite(tex, textureColors, position + off, 0);
        }

        /// <summary>
        /// Walks the square in tileSize steps and refreshes one tile per step. With size 16 and
        /// tileSize 8, x and y each take -16, -8, 0 and 8, giving 16 UpdateTile calls.
        /// </summary>
        public void ResetAlpha(Vector2 position, int size)
        {
            int startX = (int)position.x, startY = (int)position.y;

            
            for (int x = -size; x < size; x += tileSize)
            {
                for (int y = -size; y < size; y += tileSize)
                {
                    var xx = x + startX;
                    var yy = y + startY;
                    visualLevelLayer.UpdateTile(new Vector2(xx, yy), true);
                }
            }
        }

        /// <summary>
        /// True when any of the eight neighbours edgeSize pixels away lies outside the obstacle
        /// mask. With edgeSize 8, (-1, -1) tests vec + (-8, -8).
        /// </summary>
        public bool IsEdge(Vector2 vec)
        {
            for (int i = 0; i < edgeWindowPoints; ++i)
            {
                var x = edgeWindow[i, 0];
                var y = edgeWindow[i, 1];

                if (!visualLevelLayer.CheckMask(vec + new Vector2(x, y)*edgeSize, obstacleMask))
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// The eight neighbour offsets around a cell, without the centre.
        /// </summary>
        static int[,] edgeWindow = new int[,]
        {
             { -1, -1},
             { 0, -1},
             { 1, -1},

             { -1, 0},
             {1,0},

             { -1, 1},
             { 0, 1},
             { 1, 1} 
        };

        static int edgeWindowPoints = edgeWindow.GetLength(0);

        /// <summary>
        /// Returns zero for a point outside the obstacle mask. Otherwise it returns a vector
        /// pointing away from open space. Pairs of open sides are checked first, then single sides,
        /// then diagonals; for example, open right and bottom give (-1, 1). A fully enclosed point
        /// also returns zero.
        /// </summary>
        public Vector2 GetEdgeNormal(Vector2 vec)
        {
            if (!visualLevelLayer.CheckMask(vec, obstacleMask))
            {
                return Vector2.zero;
            }

            var right = !visualLevelLayer.CheckMask(vec + new Vector2(1, 0), obstacleMask);
            var bottom = !visualLevelLayer.CheckMask(vec + new Vector2(0, -1), obstacleMask);
            var left = !visualLevelLayer.CheckMask(vec + new Vector2(-1, 0), obstacleMask);
            var top = !visualLevelLayer.CheckMask(vec + new Vector2(0, 1), obstacleMask);

            if (right && bottom)
            {
                return new Vector2(-1, 1);
            }

            if (left && bottom)
            {
                return new Vector2(1, 1);
            }

            if (right && top)
            {
                return new Vector2(-1, -1);
            }

            if (left && top)
            {
                return new Vector2(1, -1);
            }

            if (bottom)
            {
                return new Vector2(0, 1);
            }
            if (top)
            {
                return new Vector2(0, -1);
            }

            if (right)
            {
                return new Vector2(-1, 0);
            }

            if (left)
            {
                return new Vector2(1, 0);
            }

            var bottomRight = !visualLevelLayer.CheckMask(vec + new Vector2(1, -1), obstacleMask);
            var bottomLeft = !visualLevelLayer.CheckMask(vec + new Vector2(-1, -1), obstacleMask);
            var topRight = !visualLevelLayer.CheckMask(vec + new Vector2(1, 1), obstacleMask);
            var topLeft = !visualLevelLayer.CheckMask(vec + new Vector2(-1, 1), obstacleMask);


            if (bottomRight)
            {
                return new Vector2(-1, 1);
            }

            if (bottomLeft)
            {
                return new Vector2(1, 1);
            }

            if (topRight)
            {
                return new Vector2(-1, -1);
            }

            if (topLeft)
            {
                return new Vector2(1, -1);
            }


            return Vector2.zero;

        }
    }

}
