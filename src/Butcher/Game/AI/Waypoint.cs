using System;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.AI
{
	/// <summary>
	/// One node of an AI path graph. Links are directed: a two-way connection is a link each way.
	/// </summary>
	public class Waypoint : MonoBehaviour
	{
		/// <summary>
		/// The node picked in the editor's waypoint panel.
		/// </summary>
		public static Waypoint Selected { get; set; }

		private readonly List<Waypoint> connections = new List<Waypoint>();

		public Vector2 Position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>
		/// The nodes this one leads to.
		/// </summary>
		public IList<Waypoint> Connections
		{
			get { return connections; }
		}

		public void ConnectTo(Waypoint other)
		{
			ConnectOneWayTo(other);
			if (other != null)
			{
				other.ConnectOneWayTo(this);
			}
		}

		public void ConnectOneWayTo(Waypoint other)
		{
			if (other != null && other != this && !connections.Contains(other))
			{
				connections.Add(other);
			}
		}

		public void DisconnectFrom(Waypoint other)
		{
			if (other == null)
			{
				return;
			}
			connections.Remove(other);
			other.connections.Remove(this);
		}

		/// <summary>
		/// True when a link runs either way between the two nodes.
		/// </summary>
		public bool isRelatedTo(Waypoint other)
		{
			return other != null && (connections.Contains(other) || other.connections.Contains(this));
		}

		/// <summary>
		/// The next node to walk to: a random linked node that is not in recentlyVisited (oldest
		/// first); when every linked node was visited, the one visited longest ago. Null when this
		/// node leads nowhere.
		/// </summary>
		public Waypoint GetConnected(Waypoint[] recentlyVisited)
		{
			if (recentlyVisited == null)
			{
				recentlyVisited = new Waypoint[0];
			}
			List<Waypoint> fresh = new List<Waypoint>();
			for (int i = 0; i < connections.Count; i++)
			{
				if (connections[i] != null && Array.IndexOf(recentlyVisited, connections[i]) < 0)
				{
					fresh.Add(connections[i]);
				}
			}
			if (fresh.Count > 0)
			{
				return fresh[UnityEngine.Random.Range(0, fresh.Count)];
			}

			Waypoint oldest = null;
			int oldestIndex = int.MaxValue;
			for (int i = 0; i < connections.Count; i++)
			{
				int index = Array.IndexOf(recentlyVisited, connections[i]);
				if (connections[i] != null && index < oldestIndex)
				{
					oldest = connections[i];
					oldestIndex = index;
				}
			}
			return oldest;
		}
	}
}
