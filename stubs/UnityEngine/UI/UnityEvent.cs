// Stand-in for UnityEngine.Events (Unity is not available here): the runtime listener list that Button invokes.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			// A copy, so a listener may add listeners while being called.
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}
}
