// Stand-in for the FMOD Studio Unity integration (namespace FMODUnity; FMOD is not available here):
// one Studio system for the process, event instances by path, fire-and-forget one-shots.
using System;

namespace FMODUnity
{
	public static class RuntimeManager
	{
		private static FMOD.Studio.System studioSystem;

		public static FMOD.Studio.System StudioSystem
		{
			get
			{
				if (studioSystem == null)
				{
					studioSystem = new FMOD.Studio.System();
				}
				return studioSystem;
			}
		}

		/// <summary>Bank files are not read here, so every non-empty path names an event.</summary>
		public static FMOD.Studio.EventInstance CreateInstance(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("FMOD event not found: empty path");
			}
			return new FMOD.Studio.EventInstance(StudioSystem.GetEvent(path));
		}

		public static void PlayOneShot(string path, UnityEngine.Vector3 position)
		{
			var instance = CreateInstance(path);
			instance.set3DAttributes(new FMOD.ATTRIBUTES_3D
			{
				position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z },
				forward = new FMOD.VECTOR { x = 0f, y = 0f, z = 1f },
				up = new FMOD.VECTOR { x = 0f, y = 1f, z = 0f },
			});
			instance.start();
			instance.release();
		}
	}

	public static class RuntimeUtils
	{
		/// <summary>There are no native FMOD libraries to load here.</summary>
		public static void EnforceLibraryOrder()
		{
		}
	}
}
