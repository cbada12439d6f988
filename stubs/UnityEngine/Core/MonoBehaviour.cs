// Stand-in for UnityEngine's MonoBehaviour (Unity is not available here): script lifecycle state, coroutines and Invoke.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		internal bool enabledCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("StartCoroutine: routine is null");
			}
			if (isDestroyed || gameObjectRef == null || !gameObjectRef.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine: " + name + " is inactive or destroyed.");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
			{
				Coroutines.Stop(routine);
			}
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invokes.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke(string methodName)
		{
			Invokes.Cancel(this, methodName);
		}

		internal override void StandInDestroyed()
		{
			Coroutines.StopAll(this);
			Invokes.Cancel(this, null);
			base.StandInDestroyed();
		}
	}

	/// <summary>The pending Invoke/InvokeRepeating calls (run by EngineLoop after the coroutines).</summary>
	internal static class Invokes
	{
		private class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
			public float repeat;
			public int frame;
			public bool cancelled;
		}

		private static readonly System.Collections.Generic.List<Entry> entries = new System.Collections.Generic.List<Entry>();

		public static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			entries.Add(new Entry { owner = owner, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat, frame = Time.frameCount });
		}

		public static void Cancel(MonoBehaviour owner, string method)
		{
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				if (ReferenceEquals(entries[i].owner, owner) && (method == null || entries[i].method == method))
				{
					entries[i].cancelled = true;
					entries.RemoveAt(i);
				}
			}
		}

		public static void Run()
		{
			Entry[] snapshot = entries.ToArray();
			float now = Time.time;
			for (int i = 0; i < snapshot.Length; i++)
			{
				Entry e = snapshot[i];
				if (e.cancelled || e.frame >= Time.frameCount || e.due > now)
				{
					continue;
				}
				if (e.owner.isDestroyed)
				{
					e.cancelled = true;
					entries.Remove(e);
					continue;
				}
				// This stub runs a repeat rate of zero or less once, as a plain Invoke; Unity's
				// InvokeRepeating rejects such a rate with an error.
				if (e.repeat > 0f)
				{
					e.due += e.repeat;
					e.frame = Time.frameCount;
				}
				else
				{
					e.cancelled = true;
					entries.Remove(e);
				}
				MethodInfo m = MessageTable.FindMethod(e.owner.GetType(), e.method, 0);
				if (m == null)
				{
					Debug.LogError("Invoke: no method " + e.owner.GetType().Name + "." + e.method + ".");
					continue;
				}
				Lifecycle.Call(e.owner, m, null);
			}
		}

		public static void Reset()
		{
			entries.Clear();
		}
	}
}
