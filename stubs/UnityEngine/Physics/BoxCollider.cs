// Stand-in for UnityEngine's BoxCollider (Unity is not available here): a box of size around center in local space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center = new Vector3(0f, 0f, 0f);
		[SerializeField] private Vector3 m_Size = new Vector3(1f, 1f, 1f);

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; Physics.MarkCollidersChanged(); }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; Physics.MarkCollidersChanged(); }
		}

		internal override Aabb WorldBox()
		{
			// One walk up the hierarchy gives the world centre, scale and rotation together.
			Vector3 c = m_Center;
			Vector3 s = m_Size;
			Quaternion r = Quaternion.identity;
			bool rotated = false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				Vector3 scale = t.localScale;
				Quaternion turn = t.localRotation;
				c = new Vector3(c.x * scale.x, c.y * scale.y, c.z * scale.z);
				s = new Vector3(s.x * scale.x, s.y * scale.y, s.z * scale.z);
				if ((turn.x != 0f) || (turn.y != 0f) || (turn.z != 0f))
				{
					c = turn * c;
					r = turn * r;
					rotated = true;
				}
				c += t.localPosition;
			}
			float hx = System.Math.Abs(s.x) * 0.5f;
			float hy = System.Math.Abs(s.y) * 0.5f;
			float hz = System.Math.Abs(s.z) * 0.5f;
			if (rotated)
			{
				// A turned box is covered by the axis-aligned box around its corners.
				Vector3 ax = r * new Vector3(hx, 0f, 0f);
				Vector3 ay = r * new Vector3(0f, hy, 0f);
				Vector3 az = r * new Vector3(0f, 0f, hz);
				float ex = System.Math.Abs(ax.x) + System.Math.Abs(ay.x) + System.Math.Abs(az.x);
				float ey = System.Math.Abs(ax.y) + System.Math.Abs(ay.y) + System.Math.Abs(az.y);
				float ez = System.Math.Abs(ax.z) + System.Math.Abs(ay.z) + System.Math.Abs(az.z);
				hx = ex;
				hy = ey;
				hz = ez;
			}
			return new Aabb(c.x - hx, c.y - hy, c.z - hz, c.x + hx, c.y + hy, c.z + hz);
		}
	}
}
