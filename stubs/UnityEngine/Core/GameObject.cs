// Stand-in for UnityEngine's GameObject (Unity is not available here): components, active state, tag, layer, find by tag, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private Transform ownTransform;
		private bool activeSelfValue = true;
		internal bool isPrefabAsset;
		private string objectName;

		/// <summary>
		/// This is a plain field, so any string is accepted. In Unity, setting tag to a tag that is
		/// not defined throws a UnityException.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is stored here. Unity takes only layers 0 to 31 and logs an error for any other
		/// value.
		/// </summary>
		public int layer;
		public bool isStatic;

		/// <summary>
		/// The default name here is "GameObject", while Unity names an object made this way "New
		/// Game Object".
		/// </summary>
		public GameObject() : this("GameObject")
		{
		}

		public GameObject(string name)
		{
			objectName = name;
			ownTransform = new Transform();
			AttachComponent(ownTransform);
		}

		internal override string GetNameInternal()
		{
			return objectName;
		}

		internal override void SetNameInternal(string value)
		{
			objectName = value;
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfValue || isDestroyed)
				{
					return false;
				}
				Transform p = ownTransform.parent;
				if (p == null)
				{
					return !isPrefabAsset;
				}
				return p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
			{
				return;
			}
			bool was = activeInHierarchy;
			activeSelfValue = value;
			Lifecycle.ActiveChanged(this, was);
		}

		/// <summary>Stand-in only: sets activeSelf without callbacks (the clone before it is placed).</summary>
		internal void SetActiveSelfSilently(bool value)
		{
			activeSelfValue = value;
		}

		/// <summary>
		/// Stand-in only: makes this object (and everything under it) a prefab asset, as the assets of a Unity
		/// project are: out of the scene, so it gets no Awake/OnEnable/Start/Update and Find does not see it,
		/// while Instantiate copies it into the scene with its own activeSelf. Resources.RegisterStandIn calls it.
		/// </summary>
		public void MarkAsPrefabStandIn()
		{
			if (isPrefabAsset)
			{
				return;
			}
			bool was = activeInHierarchy;
			isPrefabAsset = true;
			Lifecycle.ActiveChanged(this, was);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		internal void AttachComponent(Component c)
		{
			c.gameObjectRef = this;
			components.Add(c);
		}

		internal void ReplaceTransform(Transform replacement)
		{
			Transform old = ownTransform;
			replacement.gameObjectRef = this;
			replacement.CopyPlacementFrom(old);
			int index = components.IndexOf(old);
			components[index] = replacement;
			ownTransform = replacement;
			old.MarkDestroyed();
		}

		// ---- AddComponent ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return ownTransform;
			}
			if (typeof(RectTransform).IsAssignableFrom(componentType))
			{
				if (!(ownTransform is RectTransform))
				{
					ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
				}
				return ownTransform;
			}
			object[] requires = componentType.GetCustomAttributes(typeof(RequireComponent), true);
			for (int i = 0; i < requires.Length; i++)
			{
				RequireComponent r = (RequireComponent)requires[i];
				AddRequired(r.requiredType);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy)
			{
				Lifecycle.Activate(mb);
			}
			return c;
		}

		private void AddRequired(Type t)
		{
			if (t == null || t.IsAbstract || GetComponent(t) != null)
			{
				return;
			}
			AddComponent(t);
		}

		// ---- GetComponent ----

		public T GetComponent<T>()
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (c.isDestroyed)
				{
					continue;
				}
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == type || t.FullName == type)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.isDestroyed && c is T)
				{
					results.Add((T)(object)c);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				T own = GetComponent<T>();
				if (own != null)
				{
					return own;
				}
			}
			for (int i = 0; i < ownTransform.children.Count; i++)
			{
				T found = ownTransform.children[i].gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(includeInactive, result);
			return result.ToArray();
		}

		private void CollectInChildren<T>(bool includeInactive, List<T> results)
		{
			if (includeInactive || activeInHierarchy)
			{
				for (int i = 0; i < components.Count; i++)
				{
					Component c = components[i];
					if (!c.isDestroyed && c is T)
					{
						results.Add((T)(object)c);
					}
				}
			}
			for (int i = 0; i < ownTransform.children.Count; i++)
			{
				ownTransform.children[i].gameObject.CollectInChildren(includeInactive, results);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = ownTransform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T found = t.gameObject.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default(T);
		}

		// ---- Messages ----

		public void SendMessage(string methodName)
		{
			Messages.Send(this, methodName, false, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			Messages.Send(this, methodName, true, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Messages.Send(this, methodName, false, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, true, value, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			Messages.SendUpwards(this, methodName, true, value, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			Messages.Broadcast(this, methodName, false, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Messages.Broadcast(this, methodName, true, parameter, options);
		}

		// ---- Find ----

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws a UnityException.
			List<GameObject> result = new List<GameObject>();
			List<GameObject> all = AllLive<GameObject>();
			for (int i = 0; i < all.Count; i++)
			{
				if (all[i].activeInHierarchy && all[i].tag == tag)
				{
					result.Add(all[i]);
				}
			}
			return result.ToArray();
		}

		public static GameObject FindWithTag(string tag)
		{
			// A tag that is not defined gives null here, while Unity throws.
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		// ---- Destroy ----

		internal override void DestroyNow()
		{
			if (isDestroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				Lifecycle.Deactivate(this);
			}
			DestroyTree(this);
			Transform p = ownTransform.parent;
			if (p != null)
			{
				p.children.Remove(ownTransform);
				ownTransform.parentRef = null;
			}
		}

		private static void DestroyTree(GameObject go)
		{
			Transform[] kids = go.ownTransform.children.ToArray();
			for (int i = 0; i < kids.Length; i++)
			{
				DestroyTree(kids[i].gameObject);
			}
			Component[] comps = go.components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				MonoBehaviour mb = comps[i] as MonoBehaviour;
				if (mb != null && mb.awoken && !mb.isDestroyed)
				{
					Lifecycle.Call(mb, MessageTable.Get(mb.GetType()).OnDestroy);
				}
			}
			for (int i = 0; i < comps.Length; i++)
			{
				comps[i].StandInDestroyed();
			}
			go.MarkDestroyed();
		}
	}
}
