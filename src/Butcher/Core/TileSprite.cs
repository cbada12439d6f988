/*
 * For each sprite in a tk2d tile map's collection, records its UV rectangle, its pixel rectangle
 * in the atlas and its placement. It also builds a square color array, tileSize on each side,
 * holding the sprite's pixels with transparent padding. The result has one slot per sprite
 * definition, and invalid sprites leave their slot at the default with isValid false.
 */
using UnityEngine;


namespace Butcher.Core
{
	public struct TileSprite {
		public Texture tex;
		public Color[] tileColors;

		public float x;
		public float y;
		public float w;
		public float h;
		
		public int srcX;
		public int srcY;
		public int srcW;
		public int srcH;
		
		public int imageX ;
		public int imageY ;
		
		public int imageW;
		public int imageH;

        public int tileID;
		public bool isValid;
		
		public static TileSprite[] ExtractFromTileMap(tk2dTileMap level)
		{
			tk2dSpriteCollectionData imageCollection = level.SpriteCollectionInst;
			tk2dSpriteDefinition[] sprites = imageCollection.spriteDefinitions;

			TileSprite[] ret = new TileSprite[sprites.Length];			
			
			for (int i = 0; i < sprites.Length; i++)
			{
				tk2dSpriteDefinition spriteDef = sprites[i];
				
				Texture2D tex = spriteDef.material.mainTexture as Texture2D;
				
				// Corners 0 and 3 are treated as opposite corners, so w and h are the UV extents.
				// A zero or negative extent marks the sprite invalid.
				float w = spriteDef.uvs[3].x - spriteDef.uvs[0].x;
				float h = spriteDef.uvs[3].y - spriteDef.uvs[0].y;
				
				// Example: UV x 0.25 on a 512-wide texture gives srcX 128, and a UV width of
				// 0.0625 gives srcW 32.
				TileSprite t = new TileSprite() {
					tex = tex, 
					// UVs
					x = spriteDef.uvs[0].x,
					y = spriteDef.uvs[0].y,
					
					w = w,
					h = h,
					
					// Pixels UVs
					srcX = (int)(spriteDef.uvs[0].x * tex.width),
					srcY = (int)(spriteDef.uvs[0].y * tex.height),
					
					srcW = (int)(w * tex.width),
					srcH = (int)(h * tex.height),
					
					// Pixels image coords
					imageX = (int)(spriteDef.positions[0].x + spriteDef.regionW / 2),
					imageY = (int)(spriteDef.positions[0].y + spriteDef.regionH / 2),
					
					imageW = (int)(spriteDef.positions[3].x - spriteDef.positions[0].x),
					imageH = (int)(spriteDef.positions[3].y - spriteDef.positions[0].y),
					
					isValid = w > 0f && h > 0f
				};
				
				if (!t.isValid)
					continue;
				
				// GetPixels returns the block row by row from the bottom, so pixel (x, y) sits at
				// index x + y * imageW, as the copy below assumes.
				Color[] tex_colors = (t.tex as Texture2D).GetPixels(t.srcX, t.srcY, t.imageW, t.imageH);
				
				// The tile map's x tile size is used for both dimensions.
				int tileSize = (int)level.data.tileSize.x;
				
				Color[] tileColors = new Color[tileSize * tileSize];
				
				for (int x = 0; x < tileSize; x++) 
				{
					for (int y = 0; y < tileSize; y++) 
					{
						Color c;
						
						// Pixels outside the placed sprite rectangle are made fully transparent.
						// For example, with tileSize 32, imageX 4 and imageW 24, columns 4 through
						// 27 are filled.
						if (x >= t.imageX && y >= t.imageY && x < t.imageX + t.imageW && y < t.imageY + t.imageH)
							c = tex_colors[(x - t.imageX) + (y - t.imageY) * t.imageW];
						else 
							c = new Color(0f, 0f, 0f, 0f);
						
						// Uses the same x + y * width layout as GetPixels, so the array matches a
						// tileSize square for SetPixels.
						tileColors[x + y * tileSize] = c;
					}
				}
				
				t.tileColors = tileColors;
				
				ret[i] = t;
			}
			
			return ret;
		}
	}
}
