using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Start
{
	public static class MenuScene
	{
		public static void RegisterAssets()
		{
		}

		public static GameObject Build()
		{
			return null;
		}
	}
}
