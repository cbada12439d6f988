// Stand-in for UnityEngine's coroutine types (Unity is not available here): Coroutine, the yield instructions and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool finished;
		internal Coroutines.WaitKind wait;
		internal float waitUntil;
		internal int waitFrame;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>The running coroutines; EngineLoop resumes them at their points of the frame.</summary>
	internal static class Coroutines
	{
		internal enum WaitKind
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Other
		}

		private static readonly List<Coroutine> running = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			running.Add(c);
			Step(c);
			return c;
		}

		private static void Step(Coroutine c)
		{
			while (true)
			{
				bool more;
				try
				{
					more = c.routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.finished)
				{
					return;
				}
				if (!more)
				{
					Finish(c);
					return;
				}
				object y = c.routine.Current;
				c.waitFrame = Time.frameCount;
				if (y == null)
				{
					c.wait = WaitKind.NextFrame;
				}
				else if (y is WaitForSeconds)
				{
					c.wait = WaitKind.Seconds;
					c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				}
				else if (y is WaitForEndOfFrame)
				{
					c.wait = WaitKind.EndOfFrame;
				}
				else if (y is Coroutine || y is IEnumerator)
				{
					Coroutine inner = y as Coroutine;
					if (inner == null)
					{
						inner = Start(c.owner, (IEnumerator)y);
					}
					if (inner.finished)
					{
						continue;
					}
					c.wait = WaitKind.Other;
					inner.waiters.Add(c);
				}
				else
				{
					// Here any other yielded value waits just one frame; Unity waits for an
					// AsyncOperation to finish or for the physics step on WaitForFixedUpdate.
					c.wait = WaitKind.NextFrame;
				}
				return;
			}
		}

		private static void Finish(Coroutine c)
		{
			if (c.finished)
			{
				return;
			}
			c.finished = true;
			running.Remove(c);
			Coroutine[] waiters = c.waiters.ToArray();
			c.waiters.Clear();
			for (int i = 0; i < waiters.Length; i++)
			{
				if (!waiters[i].finished)
				{
					Step(waiters[i]);
				}
			}
		}

		public static void Stop(Coroutine c)
		{
			Finish(c);
		}

		public static void StopAll(MonoBehaviour owner)
		{
			Coroutine[] all = running.ToArray();
			for (int i = 0; i < all.Length; i++)
			{
				if (ReferenceEquals(all[i].owner, owner))
				{
					all[i].finished = true;
					running.Remove(all[i]);
				}
			}
			for (int i = 0; i < all.Length; i++)
			{
				if (ReferenceEquals(all[i].owner, owner))
				{
					Coroutine[] waiters = all[i].waiters.ToArray();
					all[i].waiters.Clear();
					for (int k = 0; k < waiters.Length; k++)
					{
						if (!waiters[k].finished)
						{
							Step(waiters[k]);
						}
					}
				}
			}
		}

		/// <summary>Resumes the coroutines waiting for the given point of the frame.</summary>
		public static void Resume(WaitKind point)
		{
			if (running.Count == 0)
			{
				return;
			}
			Coroutine[] snapshot = running.ToArray();
			for (int i = 0; i < snapshot.Length; i++)
			{
				Coroutine c = snapshot[i];
				if (c.finished || !IsDue(c, point))
				{
					continue;
				}
				Step(c);
			}
		}

		private static bool IsDue(Coroutine c, WaitKind point)
		{
			switch (c.wait)
			{
				case WaitKind.NextFrame:
					return point == WaitKind.NextFrame && c.waitFrame < Time.frameCount;
				case WaitKind.Seconds:
					return point == WaitKind.NextFrame && c.waitFrame < Time.frameCount && Time.time >= c.waitUntil;
				case WaitKind.EndOfFrame:
					return point == WaitKind.EndOfFrame;
				default:
					return false;
			}
		}

		public static void Reset()
		{
			running.Clear();
		}
	}
}
