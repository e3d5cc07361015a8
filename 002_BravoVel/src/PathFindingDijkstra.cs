using System.Collections.Generic;

/// <summary>
/// Shortest paths over the country graph (nodes are country numbers, edges land neighbours and
/// migration routes). ComputeFromAllToTarget runs Dijkstra from one target over the edges
/// reversed, so afterwards every node knows its distance to the target and its next step there.
/// </summary>
public class PathFindingDijkstra
{
	public class NodeDistance
	{
		public int node;

		/// <summary>Remaining distance from this node to the target.</summary>
		public float distance;

		public NodeDistance(int node, float distance)
		{
			this.node = node;
			this.distance = distance;
		}
	}

	private struct Edge
	{
		public int to;
		public float weight;
	}

	private readonly int nodeCount;
	private readonly List<Edge>[] incoming;
	private readonly float[] distances;
	private readonly int[] next;
	private int target = -1;

	/// <summary>Set by the owner to tell when the graph was built (the disease's path status).</summary>
	public int status = -1;

	public PathFindingDijkstra(int nodeCount)
	{
		this.nodeCount = nodeCount;
		incoming = new List<Edge>[nodeCount];
		distances = new float[nodeCount];
		next = new int[nodeCount];
		for (int i = 0; i < nodeCount; i++)
		{
			incoming[i] = new List<Edge>();
		}
		ResetResults();
	}

	public void Clear()
	{
		for (int i = 0; i < nodeCount; i++)
		{
			incoming[i].Clear();
		}
		ResetResults();
	}

	/// <summary>Adds a one-way edge; a shorter edge replaces a longer one between the same nodes.</summary>
	public void ConnectNodes(int from, int to, float weight)
	{
		if (from < 0 || to < 0 || from >= nodeCount || to >= nodeCount || from == to)
		{
			return;
		}
		List<Edge> edges = incoming[to];
		for (int i = 0; i < edges.Count; i++)
		{
			if (edges[i].to == from)
			{
				if (weight < edges[i].weight)
				{
					edges[i] = new Edge { to = from, weight = weight };
				}
				return;
			}
		}
		edges.Add(new Edge { to = from, weight = weight });
	}

	/// <summary>
	/// Distances from every node to target; nodes farther than maxDistance (when above 0) count as
	/// unreachable.
	/// </summary>
	public void ComputeFromAllToTarget(int target, float maxDistance)
	{
		ResetResults();
		if (target < 0 || target >= nodeCount)
		{
			return;
		}
		this.target = target;
		bool[] done = new bool[nodeCount];
		distances[target] = 0f;
		while (true)
		{
			int current = -1;
			for (int i = 0; i < nodeCount; i++)
			{
				if (!done[i] && !float.IsPositiveInfinity(distances[i]) && (current < 0 || distances[i] < distances[current]))
				{
					current = i;
				}
			}
			if (current < 0)
			{
				break;
			}
			done[current] = true;
			// Edges into current are walked backwards: a node that reaches current by an edge
			// reaches the target through it.
			foreach (Edge edge in incoming[current])
			{
				float candidate = distances[current] + edge.weight;
				if (maxDistance > 0f && candidate > maxDistance)
				{
					continue;
				}
				if (candidate < distances[edge.to])
				{
					distances[edge.to] = candidate;
					next[edge.to] = current;
				}
			}
		}
	}

	/// <summary>
	/// The path from node to the target, node first and the target last, each with its remaining
	/// distance; empty when the target cannot be reached or node is the target.
	/// </summary>
	public List<NodeDistance> GetShortestPathFrom(int node)
	{
		List<NodeDistance> path = new List<NodeDistance>();
		if (target < 0 || node < 0 || node >= nodeCount || node == target || float.IsPositiveInfinity(distances[node]))
		{
			return path;
		}
		int current = node;
		while (current >= 0 && path.Count <= nodeCount)
		{
			path.Add(new NodeDistance(current, distances[current]));
			if (current == target)
			{
				break;
			}
			current = next[current];
		}
		return path;
	}

	/// <summary>Distance from node to the target, -1 when it cannot be reached.</summary>
	public float GetPathDistanceFrom(int node)
	{
		if (target < 0 || node < 0 || node >= nodeCount || float.IsPositiveInfinity(distances[node]))
		{
			return -1f;
		}
		return distances[node];
	}

	private void ResetResults()
	{
		target = -1;
		for (int i = 0; i < nodeCount; i++)
		{
			distances[i] = float.PositiveInfinity;
			next[i] = -1;
		}
	}
}
