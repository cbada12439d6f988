using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Start
{
	public static class LevelScene
	{
		public static void RegisterAssets()
		{
		}

		public static List<GameObject> Build()
		{
			return new List<GameObject>();
		}
	}
}
