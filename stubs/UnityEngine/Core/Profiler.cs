// Stand-in for UnityEngine.Profiling's Profiler (Unity is not available here): memory figures of this process's managed heap.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static uint GetTotalAllocatedMemory()
		{
			return Clamp(GC.GetTotalMemory(false));
		}

		public static uint GetTotalReservedMemory()
		{
			return Clamp(GC.GetGCMemoryInfo().TotalCommittedBytes);
		}

		public static uint GetTotalUnusedReservedMemory()
		{
			return Clamp(Math.Max(0L, GC.GetGCMemoryInfo().TotalCommittedBytes - GC.GetTotalMemory(false)));
		}

		private static uint Clamp(long bytes)
		{
			return (uint)Math.Min(bytes, uint.MaxValue);
		}
	}
}
