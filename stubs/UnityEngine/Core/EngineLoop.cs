// Stand-in for the Unity player loop (Unity is not available here): one call runs one frame of every script phase.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Stand-in only: the player loop that the start and the tests drive, one frame per call.</summary>
	public static class EngineLoop
	{
		private static double fixedAccumulator;

		/// <summary>The project's script execution order: scripts of a lower value run first in each phase.</summary>
		private static readonly Dictionary<System.Type, int> executionOrder = new Dictionary<System.Type, int>();

		/// <summary>Stand-in only: sets a script's place in the project's script execution order (default 0).</summary>
		public static void SetExecutionOrderStandIn(System.Type script, int order)
		{
			executionOrder[script] = order;
		}

		private static int ExecutionOrder(MonoBehaviour mb)
		{
			int order;
			return executionOrder.TryGetValue(mb.GetType(), out order) ? order : 0;
		}

		/// <summary>Set by Application.Quit(); the start ends its loop when it sees it.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>
		/// One frame: time advance (1/60 s times Time.timeScale), pending Start, fixed steps (FixedUpdate,
		/// Physics.Simulate; one per Time.fixedDeltaTime of scaled time, so one a frame at the default
		/// 1/60 s and none while timeScale is 0), Update, coroutines and Invokes, LateUpdate, the OnGUI pass,
		/// then the end of the frame (WaitForEndOfFrame coroutines, pending Destroy, input edges cleared).
		/// </summary>
		public static void Frame()
		{
			Time.Advance();
			Lifecycle.RunPendingStarts();

			fixedAccumulator += Time.deltaTime;
			float step = Time.fixedDeltaTime;
			while (step > 0f && fixedAccumulator >= step - 1e-6)
			{
				fixedAccumulator -= step;
				Time.inFixedStep = true;
				try
				{
					RunPhase(Phase.FixedUpdate);
					Guard(() => Physics.Simulate(step));
				}
				finally
				{
					Time.inFixedStep = false;
				}
			}
			if (fixedAccumulator < 0)
			{
				fixedAccumulator = 0;
			}

			Lifecycle.RunPendingStarts();
			RunPhase(Phase.Update);
			Coroutines.Resume(Coroutines.WaitKind.NextFrame);
			Invokes.Run();
			Lifecycle.RunPendingStarts();
			RunPhase(Phase.LateUpdate);
			Guard(Camera.RenderFrameStandIn);

			Guard(GUIUtility.BeginPassStandIn);
			RunPhase(Phase.OnGUI);
			Guard(GUIUtility.EndPassStandIn);

			Coroutines.Resume(Coroutines.WaitKind.EndOfFrame);
			Object.ProcessPendingDestroys();
			Object.CompactRegistry();
			Input.EndFrame();
		}

		/// <summary>An exception from a step is logged and the frame goes on, as in the player.</summary>
		private static void Guard(System.Action step)
		{
			try
			{
				step();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		private enum Phase
		{
			FixedUpdate,
			Update,
			LateUpdate,
			OnGUI
		}

		private static void RunPhase(Phase phase)
		{
			List<MonoBehaviour> all = Object.AllLive<MonoBehaviour>();
			if (executionOrder.Count > 0)
			{
				all = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(all, ExecutionOrder));
			}
			for (int i = 0; i < all.Count; i++)
			{
				MonoBehaviour mb = all[i];
				if (mb.isDestroyed || !mb.started || !mb.enabledCalled)
				{
					continue;
				}
				MessageTable table = MessageTable.Get(mb.GetType());
				switch (phase)
				{
					case Phase.FixedUpdate:
						Lifecycle.Call(mb, table.FixedUpdate);
						break;
					case Phase.Update:
						Lifecycle.Call(mb, table.Update);
						break;
					case Phase.LateUpdate:
						Lifecycle.Call(mb, table.LateUpdate);
						break;
					default:
						if (table.OnGUI != null)
						{
							GUIUtility.BeginOnGUIStandIn();
							Lifecycle.Call(mb, table.OnGUI);
						}
						break;
				}
			}
		}

		/// <summary>Stand-in only: sends OnApplicationQuit to every live script, as the player does before it exits.</summary>
		public static void SendApplicationQuit()
		{
			List<MonoBehaviour> all = Object.AllLive<MonoBehaviour>();
			for (int i = 0; i < all.Count; i++)
			{
				if (!all[i].isDestroyed && all[i].awoken)
				{
					Lifecycle.Call(all[i], MessageTable.Get(all[i].GetType()).OnApplicationQuit);
				}
			}
		}

		/// <summary>Stand-in only: destroys every object (no callbacks) and clears time, input, coroutines, Invokes, Resources and Application.logMessageReceived listeners.</summary>
		public static void Reset()
		{
			Object.ResetAll();
			Lifecycle.Reset();
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			Application.ResetLogListeners();
			fixedAccumulator = 0;
			QuitRequested = false;
		}
	}
}
