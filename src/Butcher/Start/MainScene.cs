using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The project settings, the assets and the main scene, as the Unity player would load them:
	/// every scene object is built inactive and wired, then the roots are activated together, so
	/// that all Awake calls run before the first frame's Start calls.
	/// </summary>
	public static class MainScene
	{
		public static void Load()
		{
			ProjectSettings.Apply();
			PrefabAssets.Register();
			LevelScene.RegisterAssets();
			MenuScene.RegisterAssets();
			CoreScene.RegisterAssets();

			List<GameObject> roots = new List<GameObject>();
			roots.AddRange(LevelScene.Build());
			GameObject gameMenu = MenuScene.Build();
			roots.AddRange(CoreScene.Build(gameMenu));
			foreach (GameObject root in roots)
			{
				root.SetActive(true);
			}
		}
	}
}
