using Butcher.Game.Components;
using UnityEngine;

namespace Butcher.Start
{
	/// <summary>
	/// The project settings the code relies on: the layers it asks for by name, numbered as in a
	/// Unity project (0-7 are Unity's own), the layer pairs that do not collide, the script
	/// execution order, and gravity in the game's units (one unit is one pixel).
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
			// Bodies on Destroyable (the vehicle) pass through actors, which are moved by their own
			// Platformer and do not stop at them either; a vehicle hurts actors through its crusher
			// trigger instead.
			int destroyable = LayerMask.NameToLayer("Destroyable");
			Physics.IgnoreLayerCollision(destroyable, LayerMask.NameToLayer("Player"));
			Physics.IgnoreLayerCollision(destroyable, LayerMask.NameToLayer("Enemy"));
			// The movement controllers run before the actors they feed, so an actor acts on this
			// frame's input.
			foreach (System.Type script in typeof(MovementController).Assembly.GetTypes())
			{
				if (script.IsSubclassOf(typeof(MovementController)))
				{
					EngineLoop.SetExecutionOrderStandIn(script, -100);
				}
			}
			// 0.1 pixels per frame squared at 60 frames a second, as the game's own particles fall.
			Physics.gravity = new Vector3(0, -360, 0);
		}
	}
}
