/*
 * Keeps a list of FMODAudioSource components whose events are playing and calls Update3D on each
 * of them every frame, so their 3D position keeps following their transform. Each source stores
 * its own index in the list. That stored index lets it be added only once and removed in constant
 * time. The list drops a source when its event ends or it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityShared.Sound
{
	public class FMOD3DUpdater : MonoBehaviour
	{
		static FMOD3DUpdater instance = null;

		/// <summary>
		/// Creates the updater on a new GameObject the first time it is asked for.
		/// </summary>
		public static FMOD3DUpdater Instance
		{
			get
			{
				if (instance == null)
				{
					var obj = new GameObject("FMOD3DUpdater");
					instance = obj.AddComponent<FMOD3DUpdater>();
				}
				return instance;
			}
		}

		/// <summary>
		/// Checks the instance without creating one; a destroyed Unity object also compares equal
		/// to null.
		/// </summary>
		public static bool IsDestroyed
		{
			get
			{
				return instance == null;
			}
		}

		[ContextMenuItem("Active Sources", "ListAllActiveSources")]
		public int debug;

		List<FMODAudioSource> audioSources = new List<FMODAudioSource>(2000);

		void ListAllActiveSources()
		{
			for (int i = 0; i < audioSources.Count; i++)
			{
				Debug.Log(audioSources[i].gameObject + " " + audioSources[i].PlaybackState);
			}
		}

		public void AddSource(FMODAudioSource source)
		{
			if (source.updaterIndex == -1)
			{
				source.updaterIndex = audioSources.Count;
				audioSources.Add(source);
			}
		}

		/// <summary>
		/// Removes by swapping the last source into the freed slot and fixing that source's stored
		/// index. For example, removing A from [A, B, C] gives [C, B] with C at index 0, and A is
		/// reset to -1. A source not in the list is ignored.
		/// </summary>
		public void RemoveSource(FMODAudioSource source)
		{
			int index = source.updaterIndex;
			if (index == -1)
			{
				return;
			}
			int last = audioSources.Count - 1;
			if (index != last)
			{
				var lastSource = audioSources[last];
				audioSources[index] = lastSource;
				lastSource.updaterIndex = index;
			}
			audioSources.RemoveAt(last);
			source.updaterIndex = -1;
		}

		void Update()
		{
			for (int i = 0; i < audioSources.Count; i++)
			{
				audioSources[i].Update3D();
			}
		}
	}
}
