// Stand-in for 2D Toolkit's sprite collection and sprite definition (tk2d is not available here): the
// tile set of the tile map, each definition naming its rectangle in the atlas of its material.
using UnityEngine;

public class tk2dSpriteCollectionData : UnityEngine.Object
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	/// <summary>
	/// Stand-in only: a tile set of count square tiles of tileSize pixels, laid out row by row from the
	/// bottom left of the material's main texture (a readable Texture2D the caller makes, blank here;
	/// power-of-two sizes keep the UV to pixel round trip exact).
	/// </summary>
	public static tk2dSpriteCollectionData CreateTileSetStandIn(int count, int tileSize, Material material)
	{
		Texture texture = material.mainTexture;
		int columns = texture.width / tileSize;
		float w = texture.width;
		float h = texture.height;
		float half = tileSize * 0.5f;
		var collection = new tk2dSpriteCollectionData { spriteDefinitions = new tk2dSpriteDefinition[count] };
		for (int i = 0; i < count; i++)
		{
			int px = i % columns * tileSize;
			int py = i / columns * tileSize;
			collection.spriteDefinitions[i] = new tk2dSpriteDefinition
			{
				material = material,
				uvs = new[]
				{
					new Vector2(px / w, py / h),
					new Vector2((px + tileSize) / w, py / h),
					new Vector2(px / w, (py + tileSize) / h),
					new Vector2((px + tileSize) / w, (py + tileSize) / h),
				},
				positions = new[]
				{
					new Vector3(-half, -half, 0f),
					new Vector3(half, -half, 0f),
					new Vector3(-half, half, 0f),
					new Vector3(half, half, 0f),
				},
				regionW = tileSize,
				regionH = tileSize,
			};
		}
		return collection;
	}
}

/// <summary>
/// One sprite: its material, the UVs and local vertex positions of its four corners (0 bottom left,
/// 3 top right), its region size in pixels, and its edge colliders as point lists.
/// </summary>
public class tk2dSpriteDefinition
{
	public Material material;
	public Vector2[] uvs = new Vector2[0];
	public Vector3[] positions = new Vector3[0];
	public int regionW;
	public int regionH;
	public Vector2[][] edgeCollider2D = new Vector2[0][];
}
