// Stand-in for the Unity player's script lifecycle (Unity is not available here): Awake/OnEnable/Start/OnDisable and message lookup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>The script message methods of a MonoBehaviour type, found once by reflection.</summary>
	internal sealed class MessageTable
	{
		private static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;

		public static MessageTable Get(Type type)
		{
			MessageTable t;
			if (!tables.TryGetValue(type, out t))
			{
				t = new MessageTable
				{
					Awake = FindMethod(type, "Awake", 0),
					OnEnable = FindMethod(type, "OnEnable", 0),
					Start = FindMethod(type, "Start", 0),
					Update = FindMethod(type, "Update", 0),
					FixedUpdate = FindMethod(type, "FixedUpdate", 0),
					LateUpdate = FindMethod(type, "LateUpdate", 0),
					OnGUI = FindMethod(type, "OnGUI", 0),
					OnDisable = FindMethod(type, "OnDisable", 0),
					OnDestroy = FindMethod(type, "OnDestroy", 0),
					OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0),
				};
				tables[type] = t;
			}
			return t;
		}

		/// <summary>
		/// The most derived instance method of that name (any visibility) with the given number of
		/// parameters (0 or 1; -1 = either, 1 preferred), declared below UnityEngine.MonoBehaviour.
		/// </summary>
		public static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
			{
				return found;
			}
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo zero = null, one = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					int n = m.GetParameters().Length;
					if (n == 0 && zero == null)
					{
						zero = m;
					}
					else if (n == 1 && one == null)
					{
						one = m;
					}
				}
				if (parameterCount == 0)
				{
					found = zero;
				}
				else if (parameterCount == 1)
				{
					found = one;
				}
				else
				{
					found = one ?? zero;
				}
				if (found != null)
				{
					break;
				}
			}
			methods[key] = found;
			return found;
		}
	}

	internal static class Lifecycle
	{
		private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();

		/// <summary>Calls a message method; exceptions are logged, as the player does; a returned IEnumerator runs as a coroutine.</summary>
		public static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
		{
			if (m == null)
			{
				return;
			}
			object result;
			try
			{
				result = m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return;
			}
			// This stub runs the returned IEnumerator as a coroutine for every message, Update and
			// Awake included; Unity does that only for some messages, such as Start, and reports a
			// script error when Update is a coroutine.
			IEnumerator routine = result as IEnumerator;
			if (routine != null)
			{
				mb.StartCoroutine(routine);
			}
		}

		/// <summary>Awake (once) and OnEnable for a behaviour that is now on an active object.</summary>
		public static void Activate(MonoBehaviour mb)
		{
			if (mb.isDestroyed)
			{
				return;
			}
			MessageTable table = MessageTable.Get(mb.GetType());
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, table.Awake);
			}
			if (mb.enabled && !mb.enabledCalled && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
			{
				mb.enabledCalled = true;
				Call(mb, table.OnEnable);
				if (!mb.started && !mb.startQueued)
				{
					mb.startQueued = true;
					pendingStarts.Add(mb);
				}
			}
		}

		public static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
			{
				ActivateTree(go);
			}
			else if (!now && wasActive)
			{
				Deactivate(go);
			}
		}

		public static void ActivateTree(GameObject go)
		{
			Component[] comps = go.components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				MonoBehaviour mb = comps[i] as MonoBehaviour;
				if (mb != null)
				{
					Activate(mb);
				}
			}
			Transform[] kids = go.transform.children.ToArray();
			for (int i = 0; i < kids.Length; i++)
			{
				if (kids[i].gameObject.activeInHierarchy)
				{
					ActivateTree(kids[i].gameObject);
				}
			}
		}

		/// <summary>OnDisable and coroutine stop for a hierarchy that was active and is not any more.</summary>
		public static void Deactivate(GameObject go)
		{
			Component[] comps = go.components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				MonoBehaviour mb = comps[i] as MonoBehaviour;
				if (mb == null)
				{
					continue;
				}
				if (mb.enabledCalled)
				{
					mb.enabledCalled = false;
					Call(mb, MessageTable.Get(mb.GetType()).OnDisable);
				}
				mb.StopAllCoroutines();
			}
			Transform[] kids = go.transform.children.ToArray();
			for (int i = 0; i < kids.Length; i++)
			{
				if (kids[i].gameObject.activeSelf)
				{
					Deactivate(kids[i].gameObject);
				}
			}
		}

		/// <summary>Start for every behaviour enabled since the last call, before its first Update.</summary>
		public static void RunPendingStarts()
		{
			while (pendingStarts.Count > 0)
			{
				MonoBehaviour[] batch = pendingStarts.ToArray();
				pendingStarts.Clear();
				for (int i = 0; i < batch.Length; i++)
				{
					MonoBehaviour mb = batch[i];
					mb.startQueued = false;
					if (mb.isDestroyed || mb.started || !mb.enabledCalled)
					{
						continue;
					}
					mb.started = true;
					Call(mb, MessageTable.Get(mb.GetType()).Start);
				}
			}
		}

		public static void Reset()
		{
			pendingStarts.Clear();
		}
	}

	internal static class Messages
	{
		private static bool Deliver(GameObject go, string methodName, bool hasArg, object arg)
		{
			bool received = false;
			Component[] comps = go.components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				MonoBehaviour mb = comps[i] as MonoBehaviour;
				if (mb == null || mb.isDestroyed)
				{
					continue;
				}
				Type type = mb.GetType();
				MethodInfo m = null;
				object[] args = null;
				if (hasArg)
				{
					m = MessageTable.FindMethod(type, methodName, 1);
					if (m != null && Accepts(m.GetParameters()[0].ParameterType, arg))
					{
						args = new object[] { arg };
					}
					else
					{
						m = MessageTable.FindMethod(type, methodName, 0);
					}
				}
				else
				{
					m = MessageTable.FindMethod(type, methodName, 0);
					if (m == null)
					{
						m = MessageTable.FindMethod(type, methodName, 1);
						if (m != null)
						{
							Type p = m.GetParameters()[0].ParameterType;
							args = new object[] { p.IsValueType ? Activator.CreateInstance(p) : null };
						}
					}
				}
				if (m != null)
				{
					received = true;
					Lifecycle.Call(mb, m, args);
				}
			}
			return received;
		}

		private static bool Accepts(Type parameterType, object arg)
		{
			if (arg == null)
			{
				return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
			}
			return parameterType.IsInstanceOfType(arg);
		}

		private static void Missing(string methodName, GameObject go, SendMessageOptions options)
		{
			if (options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage: no method " + methodName + " on " + go.name);
			}
		}

		/// <summary>Messages reach only objects active in the hierarchy; disabled behaviours on them do get them.</summary>
		public static void Send(GameObject go, string methodName, bool hasArg, object arg, SendMessageOptions options)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			if (!Deliver(go, methodName, hasArg, arg))
			{
				Missing(methodName, go, options);
			}
		}

		public static void SendUpwards(GameObject go, string methodName, bool hasArg, object arg, SendMessageOptions options)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			bool received = false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				received |= Deliver(t.gameObject, methodName, hasArg, arg);
			}
			if (!received)
			{
				Missing(methodName, go, options);
			}
		}

		public static void Broadcast(GameObject go, string methodName, bool hasArg, object arg, SendMessageOptions options)
		{
			if (go.activeInHierarchy && !BroadcastTree(go, methodName, hasArg, arg))
			{
				Missing(methodName, go, options);
			}
		}

		private static bool BroadcastTree(GameObject go, string methodName, bool hasArg, object arg)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool received = Deliver(go, methodName, hasArg, arg);
			Transform[] kids = go.transform.children.ToArray();
			for (int i = 0; i < kids.Length; i++)
			{
				received |= BroadcastTree(kids[i].gameObject, methodName, hasArg, arg);
			}
			return received;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
