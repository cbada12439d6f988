// Stand-in for UnityEngine's Rect (Unity is not available here): axis-aligned 2D rectangle (x, y, width, height).
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// 2D rectangle stored as a corner plus width and height; the xMin and yMin setters keep the
	/// opposite edge fixed, the xMax and yMax setters keep the corner fixed, and Contains includes
	/// the min edges but not the max edges.
	/// </summary>
	public struct Rect : IEquatable<Rect>
	{
		private float xPos;
		private float yPos;
		private float w;
		private float h;

		public Rect(float x, float y, float width, float height)
		{
			xPos = x;
			yPos = y;
			w = width;
			h = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public float x { get { return xPos; } set { xPos = value; } }
		public float y { get { return yPos; } set { yPos = value; } }
		public float width { get { return w; } set { w = value; } }
		public float height { get { return h; } set { h = value; } }

		public Vector2 position
		{
			get { return new Vector2(xPos, yPos); }
			set { xPos = value.x; yPos = value.y; }
		}

		public Vector2 size
		{
			get { return new Vector2(w, h); }
			set { w = value.x; h = value.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(xPos + w / 2f, yPos + h / 2f); }
			set { xPos = value.x - w / 2f; yPos = value.y - h / 2f; }
		}

		public Vector2 min
		{
			get { return new Vector2(xMin, yMin); }
			set { xMin = value.x; yMin = value.y; }
		}

		public Vector2 max
		{
			get { return new Vector2(xMax, yMax); }
			set { xMax = value.x; yMax = value.y; }
		}

		public float xMin
		{
			get { return xPos; }
			set { float oldXMax = xMax; xPos = value; w = oldXMax - xPos; }
		}

		public float yMin
		{
			get { return yPos; }
			set { float oldYMax = yMax; yPos = value; h = oldYMax - yPos; }
		}

		public float xMax
		{
			get { return w + xPos; }
			set { w = value - xPos; }
		}

		public float yMax
		{
			get { return h + yPos; }
			set { h = value - yPos; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return Contains(new Vector2(point.x, point.y));
		}

		public static bool operator ==(Rect a, Rect b)
		{
			return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		}

		public static bool operator !=(Rect a, Rect b) { return !(a == b); }

		public bool Equals(Rect other) { return this == other; }
		public override bool Equals(object other) { return other is Rect r && Equals(r); }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "x={0} y={1} w={2} h={3}", x, y, width, height);
		}
	}
}
