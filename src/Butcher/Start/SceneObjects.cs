using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Start
{
	/// <summary>
	/// The pieces that the scene and prefab builders share.
	/// </summary>
	public static class SceneObjects
	{
		/// <summary>
		/// A scene root, inactive until the whole scene is wired.
		/// </summary>
		public static GameObject Inactive(string name)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		public static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		/// <summary>
		/// A prefab asset, out of the scene until it is instantiated.
		/// </summary>
		public static GameObject Prefab(string name)
		{
			GameObject prefab = new GameObject(name);
			prefab.MarkAsPrefabStandIn();
			return prefab;
		}

		public static FMODAudioSource Sound(GameObject parent, string name, string path)
		{
			FMODAudioSource source = Child(parent, name).AddComponent<FMODAudioSource>();
			SceneFields.Set(source, "path", path);
			return source;
		}
	}
}
