using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The layers the code asks for by name, numbered as in a Unity project (0-7 are Unity's own).
	/// </summary>
	public static class ProjectSettings
	{
		public static readonly string[] Layers =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"LevelObstacle", "LevelOneWay", "ActorObstacle", "Destroyable", "InteractiveObjects",
			"PhysicsDangers", "Shield", "Dangers", "PhysicalNoOneWay", "Player", "Enemy", "FluidObstacle",
		};

		public static void Apply()
		{
			for (int layer = 0; layer < Layers.Length; layer++)
			{
				if (Layers[layer] != null)
				{
					LayerMask.SetLayerNameStandIn(layer, Layers[layer]);
				}
			}
		}
	}
}
