// Stand-in for UnityEngine's RectTransform (Unity is not available here): anchors, pivot and size within the parent's rectangle.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		private Vector2 anchoredPositionValue = Vector2.zero;
		private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		private float localZ;

		private RectTransform()
		{
		}

		internal override void CopyPlacementFrom(Transform old)
		{
			Vector3 p = old.localPosition;
			base.CopyPlacementFrom(old);
			localPosition = p;
		}

		internal void CopyRectFrom(RectTransform other)
		{
			anchorMinValue = other.anchorMinValue;
			anchorMaxValue = other.anchorMaxValue;
			anchoredPositionValue = other.anchoredPositionValue;
			sizeDeltaValue = other.sizeDeltaValue;
			pivotValue = other.pivotValue;
			localZ = other.localZ;
		}

		/// <summary>The local position of the point the anchors and pivot put the rect at (zero outside a RectTransform parent).</summary>
		private Vector2 AnchorReference()
		{
			RectTransform p = parent as RectTransform;
			if (p == null)
			{
				return Vector2.zero;
			}
			Rect pr = p.rect;
			float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
			float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		private Vector2 ParentSize()
		{
			RectTransform p = parent as RectTransform;
			if (p == null)
			{
				return Vector2.zero;
			}
			Rect pr = p.rect;
			return new Vector2(pr.width, pr.height);
		}

		internal override Vector3 LocalPositionInternal
		{
			get
			{
				Vector2 r = AnchorReference();
				return new Vector3(r.x + anchoredPositionValue.x, r.y + anchoredPositionValue.y, localZ);
			}
			set
			{
				Vector2 r = AnchorReference();
				anchoredPositionValue = new Vector2(value.x - r.x, value.y - r.y);
				localZ = value.z;
			}
		}

		public Vector2 anchorMin
		{
			get { return anchorMinValue; }
			set { anchorMinValue = value; }
		}

		public Vector2 anchorMax
		{
			get { return anchorMaxValue; }
			set { anchorMaxValue = value; }
		}

		public Vector2 anchoredPosition
		{
			get { return anchoredPositionValue; }
			set { anchoredPositionValue = value; }
		}

		public Vector2 sizeDelta
		{
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}

		public Vector2 pivot
		{
			get { return pivotValue; }
			set { pivotValue = value; }
		}

		/// <summary>The rectangle in local space, relative to the pivot.</summary>
		public Rect rect
		{
			get
			{
				Vector2 ps = ParentSize();
				float w = ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
				float h = ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = ParentSize();
			Vector2 s = sizeDeltaValue;
			int i = (int)axis;
			if (i == 0)
			{
				s.x = size - ps.x * (anchorMaxValue.x - anchorMinValue.x);
			}
			else
			{
				s.y = size - ps.y * (anchorMaxValue.y - anchorMinValue.y);
			}
			sizeDeltaValue = s;
		}
	}
}
