using UnityEngine;

namespace Butcher.Game
{
	/// <summary>
	/// Holds the shared physic materials that mark what a collider is made of: actors' bodies are
	/// flesh, gore debris is gib. One is made when the scene has none.
	/// </summary>
	public class PhysicsManager : MonoBehaviour
	{
		[System.Serializable]
		public class Materials
		{
			public PhysicMaterial flesh;
			public PhysicMaterial gib;
		}

		private static PhysicsManager instance;

		public Materials materials = new Materials();

		public static PhysicsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("PhysicsManager").AddComponent<PhysicsManager>();
				}
				return instance;
			}
		}

		private void Awake()
		{
			instance = this;

			if (materials.flesh == null)
			{
				materials.flesh = new PhysicMaterial();
				materials.flesh.name = "Flesh";
			}
			if (materials.gib == null)
			{
				materials.gib = new PhysicMaterial();
				materials.gib.name = "Gib";
			}
		}
	}
}
