// Stand-in for UnityEngine's Transform (Unity is not available here): the parent/child tree and local and world placement.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the parent and child lists and the local placement, and works out world position and
	/// rotation through the parent chain on each read. Unlike Unity, lossyScale is private and
	/// eulerAngles cannot be set.
	/// </summary>
	public class Transform : Component
	{
		internal Transform parentRef;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 localPositionValue = Vector3.zero;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;

		protected internal Transform()
		{
		}

		internal virtual Vector3 LocalPositionInternal
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		/// <summary>Copies placement, parent and children from the Transform this one replaces.</summary>
		internal virtual void CopyPlacementFrom(Transform old)
		{
			localPositionValue = old.localPositionValue;
			localRotationValue = old.localRotationValue;
			localScaleValue = old.localScaleValue;
			parentRef = old.parentRef;
			if (parentRef != null)
			{
				int index = parentRef.children.IndexOf(old);
				parentRef.children[index] = this;
			}
			children.AddRange(old.children);
			for (int i = 0; i < children.Count; i++)
			{
				children[i].parentRef = this;
			}
			old.children.Clear();
			old.parentRef = null;
		}

		public Vector3 localPosition
		{
			get { return LocalPositionInternal; }
			set { LocalPositionInternal = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentRef == null ? LocalPositionInternal : parentRef.TransformPoint(LocalPositionInternal); }
			set { LocalPositionInternal = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentRef == null ? localRotationValue : parentRef.rotation * localRotationValue; }
			set { localRotationValue = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
		}

		private Vector3 lossyScale
		{
			get { return parentRef == null ? localScaleValue : Vector3.Scale(parentRef.lossyScale, localScaleValue); }
		}

		/// <summary>Turns by the Euler angles (degrees) about the object's own axes.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotationValue = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = LocalPositionInternal + localRotationValue * Vector3.Scale(localScaleValue, point);
			return parentRef == null ? p : parentRef.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentRef == null ? point : parentRef.InverseTransformPoint(point);
			return DivideScale(Quaternion.Inverse(localRotationValue) * (p - LocalPositionInternal), localScaleValue);
		}

		private static Vector3 DivideScale(Vector3 v, Vector3 s)
		{
			// A zero scale axis maps back to zero here rather than being divided. This affects
			// InverseTransformPoint and the scale kept by SetParent.
			return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentRef; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentRef))
			{
				return;
			}
			if (p != null && (ReferenceEquals(p, this) || p.IsChildOf(this)))
			{
				Debug.LogError("SetParent: the new parent is this transform or lies under it.");
				return;
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (parentRef != null)
			{
				parentRef.children.Remove(this);
			}
			parentRef = p;
			if (p != null)
			{
				p.children.Add(this);
			}
			if (worldPositionStays)
			{
				rotation = worldRotation;
				position = worldPosition;
				localScaleValue = p == null ? worldScale : DivideScale(worldScale, p.lossyScale);
			}
			Lifecycle.ActiveChanged(go, wasActive);
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		private bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.parentRef)
			{
				if (ReferenceEquals(t, p))
				{
					return true;
				}
			}
			return false;
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				for (int i = 0; i < t.children.Count; i++)
				{
					if (t.children[i].gameObject.name == part)
					{
						next = t.children[i];
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		internal override void StandInDestroyed()
		{
			MarkDestroyed();
		}
	}
}
