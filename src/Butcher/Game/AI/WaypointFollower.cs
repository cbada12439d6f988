using Butcher.Game.Actors;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.AI
{
	/// <summary>
	/// Patrols the level's waypoint graph: starts at the nearest reachable waypoint, and on
	/// reaching one moves on to a linked waypoint it has not visited lately, sometimes standing a
	/// while first. The controller walks the actor to CurrentWaypoint.
	/// </summary>
	public class WaypointFollower : MonoBehaviour
	{
		[SerializeField]
		private WaypointManager.GroupType walkingGroup = WaypointManager.GroupType.GROUND;

		[SerializeField]
		private WaypointManager.GroupType floatingGroup = WaypointManager.GroupType.FLYING;

		[SerializeField]
		private float searchRadius = 400f;

		[SerializeField]
		private float reachDistance = 8f;

		[SerializeField]
		private float standProbability = 0.3f;

		[SerializeField]
		private float minStandTime = 1f;

		[SerializeField]
		private float maxStandTime = 4f;

		private const int memorySize = 4;

		/// <summary>
		/// Flying actors use the floating group and count a waypoint reached by distance alone.
		/// </summary>
		[HideInInspector]
		public bool isFloating;

		private PlatformerActor actor;
		private readonly Queue<Waypoint> memory = new Queue<Waypoint>();
		private Waypoint currentWaypoint;
		private WaypointManager.GroupType currentGroup;
		private float standingUntil = float.NegativeInfinity;

		public Waypoint CurrentWaypoint
		{
			get { return currentWaypoint; }
		}

		public bool Standing
		{
			get { return Time.time < standingUntil; }
			set { standingUntil = value ? Time.time + Random.Range(minStandTime, maxStandTime) : float.NegativeInfinity; }
		}

		private void Awake()
		{
			actor = GetComponent<PlatformerActor>();
		}

		/// <summary>
		/// Forgets the visited waypoints and the current one, so the patrol restarts from the
		/// nearest waypoint.
		/// </summary>
		public void ClearMemory()
		{
			memory.Clear();
			currentWaypoint = null;
		}

		public void UseWaypoints()
		{
			UseWaypoints(isFloating ? floatingGroup : walkingGroup, reachDistance);
		}

		/// <summary>
		/// Follows the given group; a waypoint is reached within reach units.
		/// </summary>
		public void UseWaypoints(WaypointManager.GroupType group, float reach)
		{
			if (group != currentGroup)
			{
				currentGroup = group;
				ClearMemory();
			}

			if (currentWaypoint == null)
			{
				// Searched from the eyes, so the ground under the feet does not block the view.
				Vector3 from = actor != null ? actor.SightPosition3 : transform.position;
				currentWaypoint = WaypointManager.Current.GetNearestWaypointInAreaNoCollision(group, from, searchRadius);
				Remember(currentWaypoint);
				return;
			}

			if (IsReached(currentWaypoint, reach))
			{
				Waypoint next = currentWaypoint.GetConnected(memory.ToArray());
				if (next != null)
				{
					currentWaypoint = next;
					Remember(next);
				}

				if (Random.value < standProbability)
				{
					Standing = true;
				}
			}
		}

		private bool IsReached(Waypoint waypoint, float reach)
		{
			Vector2 offset = waypoint.Position - (Vector2)transform.position;
			if (isFloating)
			{
				return offset.magnitude <= reach;
			}

			// Walkers only need to be level with the waypoint within two reaches (a jump or drop).
			return Mathf.Abs(offset.x) <= reach && Mathf.Abs(offset.y) <= reach * 2f;
		}

		private void Remember(Waypoint waypoint)
		{
			if (waypoint == null)
			{
				return;
			}

			memory.Enqueue(waypoint);
			while (memory.Count > memorySize)
			{
				memory.Dequeue();
			}
		}
	}
}
