// Stand-in for UnityEngine's Component and Behaviour (Unity is not available here): the parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		public GameObject gameObject
		{
			get { return gameObjectRef; }
		}

		public Transform transform
		{
			get { return gameObjectRef == null ? null : gameObjectRef.transform; }
		}

		internal override string GetNameInternal()
		{
			return gameObjectRef == null ? "" : gameObjectRef.name;
		}

		internal override void SetNameInternal(string value)
		{
			if (gameObjectRef != null)
			{
				gameObjectRef.name = value;
			}
		}

		public string tag
		{
			get { return gameObjectRef.tag; }
			// Any string is stored here, including a tag that is not defined. Unity throws a
			// UnityException when a tag is set to an undefined tag.
			set { gameObjectRef.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return gameObjectRef.tag == tag;
		}

		public T GetComponent<T>()
		{
			return gameObjectRef.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObjectRef.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return gameObjectRef.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return gameObjectRef.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			gameObjectRef.GetComponents(results);
		}

		public T GetComponentInChildren<T>()
		{
			return gameObjectRef.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return gameObjectRef.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObjectRef.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return gameObjectRef.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			gameObjectRef.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			gameObjectRef.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			gameObjectRef.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			gameObjectRef.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			gameObjectRef.SendMessageUpwards(methodName, value, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			gameObjectRef.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			gameObjectRef.BroadcastMessage(methodName, parameter, options);
		}

		/// <summary>Destroying a single component (not its whole GameObject).</summary>
		internal override void DestroyNow()
		{
			if (isDestroyed)
			{
				return;
			}
			if (this is Transform)
			{
				Debug.LogError("Destroy: a Transform goes only with its GameObject.");
				return;
			}
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null)
			{
				if (mb.enabledCalled)
				{
					mb.enabledCalled = false;
					Lifecycle.Call(mb, MessageTable.Get(mb.GetType()).OnDisable);
				}
				if (mb.awoken)
				{
					Lifecycle.Call(mb, MessageTable.Get(mb.GetType()).OnDestroy);
				}
			}
			if (gameObjectRef != null)
			{
				gameObjectRef.components.Remove(this);
			}
			StandInDestroyed();
		}

		/// <summary>Marks the component destroyed and drops what runs on it (coroutines, invokes).</summary>
		internal virtual void StandInDestroyed()
		{
			MarkDestroyed();
		}
	}

	public class Behaviour : Component
	{
		private bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value)
				{
					return;
				}
				enabledValue = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && !isDestroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy)
				{
					if (value)
					{
						Lifecycle.Activate(mb);
					}
					else if (mb.enabledCalled)
					{
						mb.enabledCalled = false;
						Lifecycle.Call(mb, MessageTable.Get(mb.GetType()).OnDisable);
					}
				}
			}
		}

		/// <summary>Sets enabled without callbacks (used while copying a clone).</summary>
		internal void SetEnabledSilently(bool value)
		{
			enabledValue = value;
		}

		public bool isActiveAndEnabled
		{
			get { return enabledValue && !isDestroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}
	}
}
