using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Butcher.CameraUtils;
using Butcher.InGameEditor;

namespace Butcher.Game.AI
{
	/// <summary>
	/// The waypoints of one group type, kept as children of this object. Drawn over the level
	/// while the editor shows the group.
	/// </summary>
	public class WaypointGroup : MonoBehaviour
	{
		private readonly List<Waypoint> waypoints = new List<Waypoint>();
		private bool editorVisible;

		public IList<Waypoint> Waypoints
		{
			get { return waypoints; }
		}

		public void SetEditorVisible(bool visible)
		{
			editorVisible = visible;
		}

		public Waypoint AddWaypoint(Vector2 position)
		{
			GameObject obj = new GameObject("Waypoint");
			obj.transform.parent = transform;
			Waypoint waypoint = obj.AddComponent<Waypoint>();
			waypoint.Position = position;
			waypoints.Add(waypoint);
			return waypoint;
		}

		/// <summary>
		/// Unlinks the node from every other node of the group and destroys it. A null node or
		/// one from another group is ignored.
		/// </summary>
		public void RemoveWaypoint(Waypoint waypoint)
		{
			if (waypoint == null || !waypoints.Remove(waypoint))
			{
				return;
			}
			for (int i = 0; i < waypoints.Count; i++)
			{
				waypoints[i].DisconnectFrom(waypoint);
			}
			if (Waypoint.Selected == waypoint)
			{
				Waypoint.Selected = null;
			}
			Destroy(waypoint.gameObject);
		}

		public void RemoveAllWaypoints()
		{
			for (int i = 0; i < waypoints.Count; i++)
			{
				if (Waypoint.Selected == waypoints[i])
				{
					Waypoint.Selected = null;
				}
				if (waypoints[i] != null)
				{
					Destroy(waypoints[i].gameObject);
				}
			}
			waypoints.Clear();
		}

		/// <summary>
		/// The nearest node within radius of position, or null.
		/// </summary>
		public Waypoint GetNearest(Vector2 position, float radius)
		{
			Waypoint nearest = null;
			float nearestSqr = radius * radius;
			for (int i = 0; i < waypoints.Count; i++)
			{
				float sqr = (waypoints[i].Position - position).sqrMagnitude;
				if (sqr <= nearestSqr)
				{
					nearest = waypoints[i];
					nearestSqr = sqr;
				}
			}
			return nearest;
		}

		/// <summary>
		/// The nearest node within radius of position that can be reached in a straight line
		/// without hitting a level obstacle, or null.
		/// </summary>
		public Waypoint GetNearestNoCollision(Vector3 position, float radius)
		{
			Waypoint nearest = null;
			float nearestSqr = radius * radius;
			for (int i = 0; i < waypoints.Count; i++)
			{
				Vector3 target = new Vector3(waypoints[i].Position.x, waypoints[i].Position.y, position.z);
				Vector3 direction = target - position;
				float sqr = direction.sqrMagnitude;
				if (sqr > nearestSqr)
				{
					continue;
				}
				if (sqr > 0f && Physics.Raycast(position, direction, direction.magnitude, GameManager.levelObstacleMask))
				{
					continue;
				}
				nearest = waypoints[i];
				nearestSqr = sqr;
			}
			return nearest;
		}

		/// <summary>
		/// Layout: int count, then x and y of each node, then for each node its link count and
		/// the indices of the nodes it leads to.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			writer.Write(waypoints.Count);
			for (int i = 0; i < waypoints.Count; i++)
			{
				writer.Write(waypoints[i].Position.x);
				writer.Write(waypoints[i].Position.y);
			}
			List<int> targets = new List<int>();
			for (int i = 0; i < waypoints.Count; i++)
			{
				targets.Clear();
				IList<Waypoint> connections = waypoints[i].Connections;
				for (int c = 0; c < connections.Count; c++)
				{
					int index = waypoints.IndexOf(connections[c]);
					if (index >= 0)
					{
						targets.Add(index);
					}
				}
				writer.Write(targets.Count);
				for (int c = 0; c < targets.Count; c++)
				{
					writer.Write(targets[c]);
				}
			}
		}

		/// <summary>
		/// Replaces the group's nodes with those read in Save's layout.
		/// </summary>
		public void Load(BinaryReader reader)
		{
			RemoveAllWaypoints();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				AddWaypoint(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
			}
			for (int i = 0; i < count; i++)
			{
				int links = reader.ReadInt32();
				for (int c = 0; c < links; c++)
				{
					int index = reader.ReadInt32();
					if (index >= 0 && index < count)
					{
						waypoints[i].ConnectOneWayTo(waypoints[index]);
					}
				}
			}
		}

		private void OnGUI()
		{
			if (!editorVisible || EditorManager.Instance == null || Pixelation.Instance == null)
			{
				return;
			}

			GL.PushMatrix();
			for (int i = 0; i < waypoints.Count; i++)
			{
				IList<Waypoint> connections = waypoints[i].Connections;
				for (int c = 0; c < connections.Count; c++)
				{
					if (connections[c] == null || Pixelation.Instance.IsLineCulled(waypoints[i].Position, connections[c].Position))
					{
						continue;
					}
					DrawLink(waypoints[i].Position, connections[c].Position);
				}
			}
			GL.PopMatrix();

			for (int i = 0; i < waypoints.Count; i++)
			{
				if (Pixelation.Instance.IsPointCulled(waypoints[i].Position))
				{
					continue;
				}
				CommonGUI.PushColor(waypoints[i] == Waypoint.Selected ? CommonGUI.GenerateSelected(GUI.color) : GUI.color);
				CommonGUI.DrawTexture(Pixelation.Instance.GameWorldToScreen(waypoints[i].Position), EditorManager.Instance.entityIcon);
				CommonGUI.PopColor();
			}
		}

		/// <summary>
		/// A line in screen space with an arrowhead at the end it leads to.
		/// </summary>
		private void DrawLink(Vector2 from, Vector2 to)
		{
			Vector2 a = Pixelation.Instance.GameWorldToScreen(from);
			Vector2 b = Pixelation.Instance.GameWorldToScreen(to);
			Vector2 direction = (b - a).normalized * 12f;
			Vector2 side = new Vector2(-direction.y, direction.x) * 0.5f;

			if (EditorManager.Instance.lineMaterial != null)
			{
				EditorManager.Instance.lineMaterial.SetPass(0);
			}
			GL.Begin(GL.LINES);
			GL.Color(Color.cyan);
			GL.Vertex3(a.x, a.y, 0);
			GL.Vertex3(b.x, b.y, 0);
			GL.Vertex3(b.x, b.y, 0);
			GL.Vertex3(b.x - direction.x + side.x, b.y - direction.y + side.y, 0);
			GL.Vertex3(b.x, b.y, 0);
			GL.Vertex3(b.x - direction.x - side.x, b.y - direction.y - side.y, 0);
			GL.End();
		}
	}
}
