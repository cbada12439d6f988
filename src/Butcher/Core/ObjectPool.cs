/*
 * Creates inactive instances of each prefab listed in the inspector, grouped under one child per
 * prefab, and hands them out through static calls that use the last pool to run Awake. Next
 * activates the following instance in a ring and sends it OnRevive. Once every instance has been
 * handed out, the oldest is reused whether or not it is still active. Done only sends OnReset, and
 * DeactivateAll hides every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Core
{
	public class ObjectPool : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake. The static methods use it, so a pool must have run Awake before they
		/// are called.
		/// </summary>
		static ObjectPool instance;
		[SerializeField]
		TypeCount[] types;
		Dictionary<GameObject, Pool> pool;

		ObjectPool() { }
		public static ObjectPool Instance { get { return instance; } }

		public static T Next<T>(T prefab) where T : MonoBehaviour
		{
			return instance.NextObj<T>(prefab);
		}
		public static GameObject Next(GameObject prefab)
		{
			return instance.NextObj(prefab);
		}
		public static void DeactivateAll()
		{
			instance.DeactivateAllObjects();
		}
		public static void Done(MonoBehaviour obj)
		{
			obj.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
		}

		void Awake()
		{
			instance = this;
			pool = new Dictionary<GameObject, Pool>();

			foreach (TypeCount t in types)
			{
				Transform group = new GameObject(t.obj.name + " : " + t.obj.GetType()).transform;
				group.parent = transform;

				// Each prefab may appear only once in types, because the prefab reference is the
				// dictionary key.
				if (pool.ContainsKey(t.obj))
					throw new UnityException("Prefab " + t.obj + " is already used.");

				Pool p = pool[t.obj] = new Pool(t.obj, t.amount);
				for (int i = 0; i < t.amount; i++)
				{
					// Instances start at the origin under their group and are deactivated straight
					// away.
					GameObject obj = Instantiate(t.obj, Vector3.zero, Quaternion.identity, group) as GameObject;
					obj.gameObject.SetActive(false);
					p.objects.Add(obj);
				}
			}
		}
		private void DeactivateAllObjects()
		{
			foreach (Pool list in pool.Values)
				foreach (GameObject obj in list.objects)
					obj.gameObject.SetActive(false);
		}
		private T NextObj<T>(T prefab) where T : MonoBehaviour
		{
			// Goes through the GameObject overload, so an unknown prefab throws rather than
			// returning null.
			GameObject obj = NextObj(prefab.gameObject);
			if (obj != null)
				return obj.GetComponent<T>();
			return null;
		}
		private GameObject NextObj(GameObject prefab)
		{
			if (prefab == null)
				throw new UnityException("Prefab is null.");

			if (pool.ContainsKey(prefab))
			{
				// Lookup uses the prefab reference itself, so passing a scene instance throws.
				GameObject obj = pool[prefab].Next();
				obj.gameObject.SetActive(true);
				obj.SendMessage("OnRevive", SendMessageOptions.DontRequireReceiver);
				return obj;
			}
			throw new UnityException("No such prefab in pool: " + prefab + ".");
		}

		[System.Serializable]
		public class TypeCount
		{
			public GameObject obj;
			public int amount;
		}
		public class Pool
		{
			public List<GameObject> objects;
			public int counter;

			public Pool(GameObject obj, int size)
			{
				Debug.Log("Creating pool for " + obj + ", size: " + size);
				objects = new List<GameObject>(size);
			}
			public GameObject Next()
			{
				if (objects.Count == 0)
					return null;

				GameObject obj = objects[counter];
				// The counter wraps at the list size. With 3 objects the order is 0, 1, 2, 0.
				counter = (counter + 1) % objects.Count;

				return obj;
			}
		}
	}
}
