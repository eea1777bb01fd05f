using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path over the leaves of a QuadNavTree: A* from leaf to leaf through the midpoints of the
/// edges they share, then straightened wherever the tree reports a clear line of sight.
/// </summary>
public class QuadPath
{
	private readonly List<Vector3> m_travelList = new List<Vector3>();
	private readonly Dictionary<QuadNode, QuadNode> m_cameFrom = new Dictionary<QuadNode, QuadNode>();
	private readonly Dictionary<QuadNode, float> m_cost = new Dictionary<QuadNode, float>();
	private readonly PriorityQueue<QuadNode, float> m_open = new PriorityQueue<QuadNode, float>();

	public bool IsValid { get; private set; }

	/// <summary>
	/// The points from start to end, the start first, all at the height given to FindPath.
	/// </summary>
	public List<Vector3> TravelList
	{
		get { return m_travelList; }
	}

	public bool FindPath(QuadNavTree a_tree, Vector3 a_start, Vector3 a_end, bool a_pathEndToStart, NodeFlags a_flags, float a_radius, float a_y)
	{
		IsValid = false;
		m_travelList.Clear();
		if (a_tree == null || a_tree.Root == null)
		{
			return false;
		}

		// Searching from the end finds the same kind of route; it is turned round afterwards so
		// the list always runs start to end.
		Vector3 from = a_pathEndToStart ? a_end : a_start;
		Vector3 to = a_pathEndToStart ? a_start : a_end;
		List<Vector3> points = Search(a_tree, from, to);
		if (points == null)
		{
			return false;
		}
		if (a_pathEndToStart)
		{
			points.Reverse();
		}
		Straighten(a_tree, points);
		foreach (Vector3 point in points)
		{
			m_travelList.Add(new Vector3(point.x, a_y, point.z));
		}
		IsValid = true;
		return true;
	}

	private List<Vector3> Search(QuadNavTree a_tree, Vector3 a_from, Vector3 a_to)
	{
		QuadNode startNode = a_tree.GetLeafNode(a_from);
		QuadNode endNode = a_tree.GetLeafNode(a_to);
		if (startNode == null || endNode == null || endNode.Blocked == QuadNode.BlockState.Fully)
		{
			return null;
		}

		m_cameFrom.Clear();
		m_cost.Clear();
		m_open.Clear();
		m_cost[startNode] = 0f;
		m_open.Enqueue(startNode, 0f);
		bool found = startNode == endNode;
		while (!found && m_open.Count > 0)
		{
			QuadNode current = m_open.Dequeue();
			float currentCost = m_cost[current];
			Vector3 currentPoint = current == startNode ? a_from : current.Position;
			foreach (QuadNode neighbor in current.GetNeighbors(a_tree.NeighborListWorkspace))
			{
				if (neighbor.Blocked != QuadNode.BlockState.Open && neighbor != endNode)
				{
					continue;
				}
				float cost = currentCost + Flat(neighbor.Position - currentPoint).magnitude;
				float known;
				if (m_cost.TryGetValue(neighbor, out known) && known <= cost)
				{
					continue;
				}
				m_cost[neighbor] = cost;
				m_cameFrom[neighbor] = current;
				if (neighbor == endNode)
				{
					found = true;
					break;
				}
				m_open.Enqueue(neighbor, cost + Flat(a_to - neighbor.Position).magnitude);
			}
		}
		if (!found)
		{
			return null;
		}

		List<Vector3> points = new List<Vector3>();
		points.Add(a_to);
		QuadNode node = endNode;
		QuadNode previous;
		while (m_cameFrom.TryGetValue(node, out previous))
		{
			points.Add(SharedEdgeMidpoint(previous, node));
			node = previous;
		}
		points.Add(a_from);
		points.Reverse();
		return points;
	}

	/// <summary>
	/// The middle of the strip where two touching leaves meet (a point when they touch only at a
	/// corner).
	/// </summary>
	private static Vector3 SharedEdgeMidpoint(QuadNode a_first, QuadNode a_second)
	{
		float minX = Mathf.Max(a_first.Bounds.min.x, a_second.Bounds.min.x);
		float maxX = Mathf.Min(a_first.Bounds.max.x, a_second.Bounds.max.x);
		float minZ = Mathf.Max(a_first.Bounds.min.z, a_second.Bounds.min.z);
		float maxZ = Mathf.Min(a_first.Bounds.max.z, a_second.Bounds.max.z);
		return new Vector3((minX + maxX) * 0.5f, 0f, (minZ + maxZ) * 0.5f);
	}

	/// <summary>
	/// Drops every point that the point before it can see past.
	/// </summary>
	private static void Straighten(QuadNavTree a_tree, List<Vector3> a_points)
	{
		int anchor = 0;
		while (anchor < a_points.Count - 2)
		{
			if (a_tree.IsLineOfSight(a_points[anchor], a_points[anchor + 2]))
			{
				a_points.RemoveAt(anchor + 1);
			}
			else
			{
				++anchor;
			}
		}
	}

	private static Vector3 Flat(Vector3 a_vector)
	{
		a_vector.y = 0f;
		return a_vector;
	}
}
