using System;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.AI
{
	/// <summary>
	/// The level's AI path graphs, one WaypointGroup per GroupType. LevelIO saves and loads the
	/// groups with the level; the editor's waypoint panel edits them.
	/// </summary>
	public class WaypointManager : MonoBehaviour
	{
		/// <summary>
		/// Values run from 0 in file order: a level file stores the groups in this order, and
		/// files older than version 7 hold the first three.
		/// </summary>
		public enum GroupType
		{
			GROUND,
			FLYING,
			SPECIAL_ENEMY
		}

		/// <summary>
		/// How far from the clicked point the editor picks a node.
		/// </summary>
		private const float probeRadius = 8f;

		private static WaypointManager current;

		private WaypointGroup[] groups;

		/// <summary>
		/// The scene's manager; one is made when the scene has none.
		/// </summary>
		public static WaypointManager Current
		{
			get
			{
				if (current == null)
				{
					current = FindObjectOfType<WaypointManager>();
					if (current == null)
					{
						current = new GameObject("WaypointManager").AddComponent<WaypointManager>();
					}
				}
				return current;
			}
		}

		public int GroupCount
		{
			get { return Enum.GetValues(typeof(GroupType)).Length; }
		}

		/// <summary>
		/// Every node of every group.
		/// </summary>
		public ICollection<Waypoint> AllWaypointsList
		{
			get
			{
				List<Waypoint> all = new List<Waypoint>();
				for (int i = 0; i < GroupCount; i++)
				{
					all.AddRange(GetGroup((GroupType)i).Waypoints);
				}
				return all;
			}
		}

		private void Awake()
		{
			if (current == null)
			{
				current = this;
			}
			CreateGroups();
		}

		private void CreateGroups()
		{
			if (groups != null)
			{
				return;
			}
			groups = new WaypointGroup[GroupCount];
			for (int i = 0; i < groups.Length; i++)
			{
				GameObject obj = new GameObject(((GroupType)i).ToString());
				obj.transform.parent = transform;
				groups[i] = obj.AddComponent<WaypointGroup>();
			}
		}

		public WaypointGroup GetGroup(GroupType type)
		{
			CreateGroups();
			return groups[(int)type];
		}

		public Waypoint AddWaypoint(GroupType type, Vector2 position)
		{
			return GetGroup(type).AddWaypoint(position);
		}

		public void RemoveWaypoint(GroupType type, Waypoint waypoint)
		{
			GetGroup(type).RemoveWaypoint(waypoint);
		}

		/// <summary>
		/// The group's node nearest to position within the editor's pick radius, or null.
		/// </summary>
		public Waypoint ProbeWaypoint(GroupType type, Vector2 position)
		{
			return GetGroup(type).GetNearest(position, probeRadius);
		}

		/// <summary>
		/// The group's nearest node within radius that a straight line from position reaches
		/// without crossing a level obstacle, or null.
		/// </summary>
		public Waypoint GetNearestWaypointInAreaNoCollision(GroupType type, Vector3 position, float radius)
		{
			return GetGroup(type).GetNearestNoCollision(position, radius);
		}
	}
}
