using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <summary>
	/// Paint drops (blood) that fly through the level and stain it where they land. A drop moves
	/// in units per frame; a drop on layer 0 lands on the first solid foreground pixel it meets,
	/// and any drop still flying when its life ends stains the background pixel behind it. The
	/// stains, darkened as dried blood, are kept per level layer pixel until RemoveAllPaint.
	/// </summary>
	public class PaintSystem : PausableMonoBehaviour
	{
		private struct Drop
		{
			public Vector2 position;
			public Vector2 velocity;
			public int life;
			public bool gravity;
			public Color32 color;
			public int layer;
			public bool large;
		}

		private static PaintSystem current;

		[SerializeField]
		private Vector2 gravity = new Vector2(0f, -0.1f);

		[SerializeField]
		private int maxDrops = 2000;

		private readonly List<Drop> drops = new List<Drop>();

		private readonly Dictionary<LevelLayer, Dictionary<int, Color32>> paint = new Dictionary<LevelLayer, Dictionary<int, Color32>>();

		private bool decalsEnabled = true;

		/// <summary>
		/// The scene's paint system; one is made when the scene has none.
		/// </summary>
		public static PaintSystem Current
		{
			get
			{
				if (current == null)
				{
					current = new GameObject("PaintSystem").AddComponent<PaintSystem>();
				}
				return current;
			}
		}

		public int PaintedPixelCount
		{
			get
			{
				int total = 0;
				foreach (Dictionary<int, Color32> pixels in paint.Values)
				{
					total += pixels.Count;
				}
				return total;
			}
		}

		private void Awake()
		{
			current = this;
			decalsEnabled = Config.visualDecals.Value;
		}

		public void Spawn(Vector2 position, Vector2 velocity, int life, bool gravity, Color32 color, int layer, bool large)
		{
			if (!decalsEnabled)
			{
				return;
			}

			if (drops.Count >= maxDrops)
			{
				drops.RemoveAt(0);
			}

			drops.Add(new Drop { position = position, velocity = velocity, life = life, gravity = gravity, color = color, layer = layer, large = large });
		}

		public void RemoveAllPaint()
		{
			drops.Clear();
			paint.Clear();
		}

		private void OnDecalEnable(bool value)
		{
			decalsEnabled = value;
			if (!value)
			{
				RemoveAllPaint();
			}
		}

		private void FixedUpdate()
		{
			LevelManager level = LevelManager.Instance;
			if (level == null || level.Foreground == null || level.Background == null)
			{
				drops.Clear();
				return;
			}

			int n = 0;
			while (n < drops.Count)
			{
				Drop drop = drops[n];
				if (Step(ref drop, level.Foreground, level.Background))
				{
					drops[n] = drop;
					n++;
				}
				else
				{
					drops.RemoveAt(n);
				}
			}
		}

		/// <summary>
		/// Moves the drop one frame, a pixel at a time. False when it has landed or ended.
		/// </summary>
		private bool Step(ref Drop drop, LevelLayer foreground, LevelLayer background)
		{
			if (drop.gravity)
			{
				drop.velocity += gravity;
			}

			int steps = Mathf.Max(1, Mathf.CeilToInt(drop.velocity.magnitude));
			Vector2 step = drop.velocity / steps;
			for (int i = 0; i < steps; i++)
			{
				drop.position += step;
				if (drop.layer == 0 && foreground.CheckMask(drop.position, GameManager.defaultMask))
				{
					Stain(foreground, drop);
					return false;
				}
			}

			if (--drop.life <= 0)
			{
				if (background.CheckMask(drop.position, GameManager.defaultMask))
				{
					Stain(background, drop);
				}
				return false;
			}

			return true;
		}

		private void Stain(LevelLayer layer, Drop drop)
		{
			Dictionary<int, Color32> pixels;
			if (!paint.TryGetValue(layer, out pixels))
			{
				pixels = new Dictionary<int, Color32>();
				paint[layer] = pixels;
			}

			int x = (int)drop.position.x;
			int y = (int)(drop.position.y + layer.TotalHeight);
			int size = drop.large ? 2 : 1;
			for (int dy = 0; dy < size; dy++)
			{
				for (int dx = 0; dx < size; dx++)
				{
					int index;
					Vector2 point = new Vector2(x + dx, drop.position.y - dy);
					if (PixelIndex(layer, x + dx, y - dy, out index) && layer.CheckMask(point, GameManager.defaultMask))
					{
						pixels[index] = ConstSettingsManager.GetStainBloodColor(drop.color);
					}
				}
			}
		}

		private static bool PixelIndex(LevelLayer layer, int x, int y, out int index)
		{
			index = x + y * layer.TotalWidth;
			return x >= 0 && y >= 0 && x < layer.TotalWidth && y < layer.TotalHeight;
		}
	}
}
