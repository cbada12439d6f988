// Stand-in for UnityEngine's Object (Unity is not available here): identity, null-after-destroy, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int nextInstanceId = 1;
		private static readonly List<Object> registry = new List<Object>();
		private static readonly Dictionary<Type, Object[]> typeCache = new Dictionary<Type, Object[]>();
		private static int destroyedInRegistry;

		private struct PendingDestroy
		{
			public Object target;
			public float time;
		}

		private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

		private int instanceId;
		internal bool isDestroyed;
		private string objectName = "";

		public Object()
		{
			InitIdentity();
		}

		/// <summary>Gives the object its id and puts it in the registry (also for copies made without a constructor).</summary>
		internal void InitIdentity()
		{
			instanceId = nextInstanceId++;
			registry.Add(this);
			typeCache.Clear();
		}

		public string name
		{
			get { return GetNameInternal(); }
			set { SetNameInternal(value); }
		}

		internal virtual string GetNameInternal()
		{
			return objectName;
		}

		internal virtual void SetNameInternal(string value)
		{
			objectName = value;
		}

		public override string ToString()
		{
			// Gives the short type name and then the name in quotes; Unity's ToString gives the
			// name and then the full type name in brackets.
			return GetType().Name + " '" + name + "'";
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && ReferenceEquals(o, null))
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.isDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, true, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, null, true, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Clone(original, parent, true, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			pendingDestroys.Add(new PendingDestroy { target = obj, time = Time.time + Math.Max(0f, t) });
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			obj.DestroyNow();
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it keeps the object alive when a new scene is
		/// loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		/// <summary>Runs the destroys that are due (called by EngineLoop at the end of a frame).</summary>
		internal static void ProcessPendingDestroys()
		{
			if (pendingDestroys.Count == 0)
			{
				return;
			}
			float now = Time.time;
			List<Object> due = new List<Object>();
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				if (pendingDestroys[i].time <= now)
				{
					due.Add(pendingDestroys[i].target);
					pendingDestroys.RemoveAt(i);
					i--;
				}
			}
			for (int i = 0; i < due.Count; i++)
			{
				if (!IsNull(due[i]))
				{
					due[i].DestroyNow();
				}
			}
		}

		/// <summary>Destroys this object now; GameObject and Component add their callbacks.</summary>
		internal virtual void DestroyNow()
		{
			MarkDestroyed();
		}

		internal void MarkDestroyed()
		{
			if (isDestroyed)
			{
				return;
			}
			isDestroyed = true;
			destroyedInRegistry++;
			typeCache.Clear();
		}

		internal static void CompactRegistry()
		{
			if (destroyedInRegistry > 0)
			{
				registry.RemoveAll(o => o.isDestroyed);
				destroyedInRegistry = 0;
			}
		}

		internal static void ResetAll()
		{
			for (int i = 0; i < registry.Count; i++)
			{
				registry[i].isDestroyed = true;
			}
			registry.Clear();
			typeCache.Clear();
			pendingDestroys.Clear();
			destroyedInRegistry = 0;
		}

		// ---- Find ----

		private static Object[] LiveOfType(Type type)
		{
			Object[] found;
			if (typeCache.TryGetValue(type, out found))
			{
				return found;
			}
			List<Object> list = new List<Object>();
			for (int i = 0; i < registry.Count; i++)
			{
				Object o = registry[i];
				if (!o.isDestroyed && type.IsInstanceOfType(o))
				{
					list.Add(o);
				}
			}
			found = list.ToArray();
			typeCache[type] = found;
			return found;
		}

		/// <summary>Every live (not destroyed) instance of T, inactive ones included, in creation order.</summary>
		internal static List<T> AllLive<T>() where T : Object
		{
			Object[] all = LiveOfType(typeof(T));
			List<T> result = new List<T>(all.Length);
			for (int i = 0; i < all.Length; i++)
			{
				if (!all[i].isDestroyed)
				{
					result.Add((T)all[i]);
				}
			}
			return result;
		}

		private static bool IsFindable(Object o)
		{
			if (o.isDestroyed)
			{
				return false;
			}
			GameObject go = o as GameObject;
			if (go != null)
			{
				return go.activeInHierarchy;
			}
			Component c = o as Component;
			if (c != null)
			{
				return c.gameObject != null && c.gameObject.activeInHierarchy;
			}
			return true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			Object[] all = LiveOfType(type);
			List<Object> result = new List<Object>();
			for (int i = 0; i < all.Length; i++)
			{
				if (IsFindable(all[i]))
				{
					result.Add(all[i]);
				}
			}
			Array arr = Array.CreateInstance(type, result.Count);
			for (int i = 0; i < result.Count; i++)
			{
				arr.SetValue(result[i], i);
			}
			return (Object[])arr;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = LiveOfType(type);
			for (int i = 0; i < all.Length; i++)
			{
				if (IsFindable(all[i]))
				{
					return all[i];
				}
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
