using System;
using UnityEngine;

namespace Butcher.Game.Actors
{
	/// <summary>
	/// Who fights whom: every class is hostile to every other class. Each class has the Unity layer
	/// named like its tag ("Player", "Enemy").
	/// </summary>
	public static class HostilityRelations
	{
		/// <summary>
		/// The mask of the classes that the given class attacks.
		/// </summary>
		public static int GetRelation(HostilityClass hostility)
		{
			int relation = 0;
			foreach (HostilityClass other in Enum.GetValues(typeof(HostilityClass)))
			{
				if (((int)other & (int)hostility) == 0)
				{
					relation |= (int)other;
				}
			}
			return relation;
		}

		public static int GetLayer(HostilityClass hostility)
		{
			int layer = LayerMask.NameToLayer(hostility.ToString().UnderlineToCamelCase());
			return layer >= 0 ? layer : 0;
		}

		/// <summary>
		/// The layers of the classes that the given class attacks.
		/// </summary>
		public static LayerMask GetHostileLayer(HostilityClass hostility)
		{
			int relation = GetRelation(hostility);
			int mask = 0;
			foreach (HostilityClass other in Enum.GetValues(typeof(HostilityClass)))
			{
				if (((int)other & relation) != 0)
				{
					mask |= 1 << GetLayer(other);
				}
			}
			return mask;
		}
	}
}
