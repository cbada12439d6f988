// Stand-in for UnityEngine's Resources (Unity is not available here): Load and LoadAll over the assets the start registers by path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		private struct Entry
		{
			public string path;
			public Object asset;
		}

		private static readonly List<Entry> entries = new List<Entry>();

		/// <summary>
		/// Stand-in only: puts an asset under a Resources path (no extension, '/' separated); several assets may
		/// share a path (a texture and its sprites). A GameObject (or a component's GameObject) becomes a prefab
		/// asset (GameObject.MarkAsPrefabStandIn): register a prefab before adding its components and children.
		/// </summary>
		public static void RegisterStandIn(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go == null && asset is Component)
			{
				go = ((Component)asset).gameObject;
			}
			if (go != null)
			{
				go.MarkAsPrefabStandIn();
			}
			entries.Add(new Entry { path = Normalize(path), asset = asset });
		}

		private static string Normalize(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		/// <summary>The asset itself when it is of the type, else for a prefab its component of that type.</summary>
		private static Object Match(Object asset, Type type)
		{
			if (asset == null)
			{
				return null;
			}
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			GameObject go = asset as GameObject;
			if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface))
			{
				return go.GetComponent(type);
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string p = Normalize(path);
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].path == p)
				{
					Object found = Match(entries[i].asset, systemTypeInstance);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		/// <summary>Every asset of the type at the path or in the folder of that name and its subfolders ("" = all).</summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string p = Normalize(path);
			List<Object> result = new List<Object>();
			for (int i = 0; i < entries.Count; i++)
			{
				string e = entries[i].path;
				if (p.Length == 0 || e == p || e.StartsWith(p + "/", StringComparison.Ordinal))
				{
					Object found = Match(entries[i].asset, systemTypeInstance);
					if (found != null && !result.Contains(found))
					{
						result.Add(found);
					}
				}
			}
			Array arr = Array.CreateInstance(systemTypeInstance, result.Count);
			for (int i = 0; i < result.Count; i++)
			{
				arr.SetValue(result[i], i);
			}
			return (Object[])arr;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return (T[])LoadAll(path, typeof(T));
		}

		/// <summary>Registered assets stay loaded; nothing else is held, so there is nothing to unload.</summary>
		public static void UnloadUnusedAssets()
		{
		}

		internal static void Reset()
		{
			entries.Clear();
		}
	}
}
