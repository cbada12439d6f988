using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The project settings, the assets and the main scene, as the Unity player would load them.
	/// </summary>
	public static class MainScene
	{
		public static void Load()
		{
			ProjectSettings.Apply();
		}
	}
}
