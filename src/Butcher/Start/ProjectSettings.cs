using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The project settings the code relies on: the layers it asks for by name, numbered as in a
	/// Unity project (0-7 are Unity's own), and gravity in the game's units (one unit is one pixel).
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
			// 0.1 pixels per frame squared at 60 frames a second, as the game's own particles fall.
			Physics.gravity = new Vector3(0, -360, 0);
		}
	}
}
