// Stand-in for UnityEngine's Camera (Unity is not available here): view settings, projection math for the point conversions, and the per-frame render callbacks with nothing drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] private bool isOrthographic;
		[SerializeField] private float orthoHalfHeight = 5f;
		[SerializeField] private float verticalAngle = 60f;
		[SerializeField] private float nearDistance = 0.3f;
		[SerializeField] private float farDistance = 1000f;
		[SerializeField] private Color clearColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		[SerializeField] private Rect viewportRect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] private RenderTexture renderTarget;

		/// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in Object.AllLive<Camera>())
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public bool orthographic { get { return isOrthographic; } set { isOrthographic = value; } }
		public float orthographicSize { get { return orthoHalfHeight; } set { orthoHalfHeight = value; } }
		public Color backgroundColor { get { return clearColor; } set { clearColor = value; } }
		public RenderTexture targetTexture { get { return renderTarget; } set { renderTarget = value; } }

		private float TargetWidth { get { return renderTarget != null ? renderTarget.width : Screen.width; } }
		private float TargetHeight { get { return renderTarget != null ? renderTarget.height : Screen.height; } }

		/// <summary>The viewport rectangle in pixels of the target (the target texture, else the screen).</summary>
		public Rect pixelRect
		{
			get
			{
				Rect r = ClampedRect;
				return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight);
			}
			set
			{
				float w = TargetWidth, h = TargetHeight;
				if (w <= 0f || h <= 0f) return;
				viewportRect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		private Rect ClampedRect
		{
			get
			{
				float xMin = Mathf.Clamp01(viewportRect.xMin), yMin = Mathf.Clamp01(viewportRect.yMin);
				float xMax = Mathf.Clamp01(viewportRect.xMax), yMax = Mathf.Clamp01(viewportRect.yMax);
				return Rect.MinMaxRect(xMin, yMin, Math.Max(xMin, xMax), Math.Max(yMin, yMax));
			}
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		private float aspect
		{
			get
			{
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
		}

		/// <summary>Draws the view at once in Unity; there is nothing to draw here.</summary>
		public void Render()
		{
		}

		/// <summary>x, y in 0..1 across the view; z is the distance in front of the camera in world units.</summary>
		private Vector3 WorldToViewportPoint(Vector3 position)
		{
			return LocalToViewport(Quaternion.Inverse(transform.rotation) * (position - transform.position));
		}

		private Vector3 LocalToViewport(Vector3 local)
		{
			float halfHeight = HalfHeightAt(local.z);
			float halfWidth = halfHeight * aspect;
			if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		private Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		/// <summary>Half the view height at distance z: constant when orthographic, growing with z in perspective.</summary>
		private float HalfHeightAt(float z)
		{
			if (isOrthographic) return orthoHalfHeight;
			return z * (float)Math.Tan(verticalAngle * 0.5f * Mathf.Deg2Rad);
		}

		/// <summary>Whether a world box is inside this camera's view volume (between the clip planes).</summary>
		private bool Sees(Bounds box)
		{
			Quaternion inverse = Quaternion.Inverse(transform.rotation);
			Vector3 min = box.min, max = box.max;
			float zMin = float.PositiveInfinity, zMax = float.NegativeInfinity;
			float vxMin = float.PositiveInfinity, vyMin = float.PositiveInfinity, vxMax = float.NegativeInfinity, vyMax = float.NegativeInfinity;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				Vector3 local = inverse * (corner - transform.position);
				zMin = Math.Min(zMin, local.z);
				zMax = Math.Max(zMax, local.z);
				if (!isOrthographic && local.z <= 0f) continue;
				Vector3 v = LocalToViewport(local);
				vxMin = Math.Min(vxMin, v.x);
				vyMin = Math.Min(vyMin, v.y);
				vxMax = Math.Max(vxMax, v.x);
				vyMax = Math.Max(vyMax, v.y);
			}
			if (zMax < nearDistance || zMin > farDistance) return false;
			return vxMax >= 0f && vxMin <= 1f && vyMax >= 0f && vyMin <= 1f;
		}

		/// <summary>
		/// Stand-in only, called by the player loop after LateUpdate: what the player's render step does
		/// for scripts, with nothing drawn. Per enabled camera: OnPreRender on the camera's
		/// scripts, OnRenderObject on every active script, OnPostRender and OnRenderImage on the camera's
		/// scripts. Then every renderer whose visibility to the cameras changed gets OnBecameVisible or
		/// OnBecameInvisible.
		/// </summary>
		internal static void RenderFrameStandIn()
		{
			List<Camera> cameras = Object.AllLive<Camera>();
			foreach (Camera cam in cameras)
			{
				if (!cam.isActiveAndEnabled) continue;
				cam.CallOnCamera("OnPreRender");
				foreach (MonoBehaviour mb in Object.AllLive<MonoBehaviour>())
				{
					if (mb.isActiveAndEnabled) Invoke(mb, "OnRenderObject", Type.EmptyTypes, null);
				}
				if (!cam.isActiveAndEnabled) continue;
				cam.CallOnCamera("OnPostRender");
				cam.CallRenderImage();
			}

			foreach (Renderer renderer in Object.AllLive<Renderer>())
			{
				bool visible = false;
				GameObject go = renderer.gameObject;
				Bounds local;
				if (renderer.enabled && go != null && go.activeInHierarchy && renderer.GetLocalBounds(out local))
				{
					Bounds world = renderer.bounds;
					foreach (Camera cam in cameras)
					{
						if (cam != null && cam.isActiveAndEnabled && cam.Sees(world))
						{
							visible = true;
							break;
						}
					}
				}
				if (visible != renderer.visibleStandIn)
				{
					renderer.visibleStandIn = visible;
					if (go != null) go.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		private void CallOnCamera(string message)
		{
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				if (mb != null && mb.isActiveAndEnabled) Invoke(mb, message, Type.EmptyTypes, null);
			}
		}

		private void CallRenderImage()
		{
			Type[] signature = { typeof(RenderTexture), typeof(RenderTexture) };
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				if (mb == null || !mb.isActiveAndEnabled || FindMessage(mb.GetType(), "OnRenderImage", signature) == null) continue;
				RenderTexture source = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24);
				Invoke(mb, "OnRenderImage", signature, new object[] { source, renderTarget });
				RenderTexture.ReleaseTemporary(source);
			}
		}

		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		private static MethodInfo FindMessage(Type type, string name, Type[] parameters)
		{
			MethodInfo found;
			if (messages.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if (found != null) break;
			}
			messages[(type, name)] = found;
			return found;
		}

		private static void Invoke(MonoBehaviour mb, string name, Type[] signature, object[] args)
		{
			MethodInfo m = FindMessage(mb.GetType(), name, signature);
			if (m == null) return;
			try
			{
				m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}
}
