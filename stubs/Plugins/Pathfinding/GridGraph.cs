// Stand-in for the A* pathfinding plug-in's grid graph: square nodes on the ground plane, searched with A*.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	internal class GridGraph
	{
		// The side of a node: the game's map cell.
		const float nodeSize = 50f;

		// Node (x, z) of this graph is global node column x0 + x, row z0 + z; global column i covers [i, i + 1) * nodeSize.
		int x0, z0;
		int width, depth;
		bool[] blocked = new bool[0];
		float groundY;

		bool Scanned
		{
			get { return width > 0 && depth > 0; }
		}

		public void Update(Bounds b)
		{
			int bx0 = Floor(b.min.x / nodeSize);
			int bz0 = Floor(b.min.z / nodeSize);
			int bx1 = Ceil(b.max.x / nodeSize);
			int bz1 = Ceil(b.max.z / nodeSize);
			if (!Scanned)
			{
				groundY = b.center.y;
				Resize(bx0, bz0, bx1 - bx0, bz1 - bz0);
			}
			else
			{
				int nx0 = Math.Min(x0, bx0);
				int nz0 = Math.Min(z0, bz0);
				Resize(nx0, nz0, Math.Max(x0 + width, bx1) - nx0, Math.Max(z0 + depth, bz1) - nz0);
			}

			List<Bounds> obstacles = new List<Bounds>();
			foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				Bounds cb = c.bounds;
				// A collider outside the scanned height, or as wide as the scanned area (the ground), is no obstacle.
				if (cb.max.y < b.min.y || cb.min.y > b.max.y)
				{
					continue;
				}
				if (cb.size.x >= b.size.x && cb.size.z >= b.size.z)
				{
					continue;
				}
				obstacles.Add(cb);
			}

			for (int z = bz0 - z0; z < bz1 - z0; z++)
			{
				for (int x = bx0 - x0; x < bx1 - x0; x++)
				{
					Vector3 p = NodePosition(x, z);
					bool hit = false;
					foreach (Bounds ob in obstacles)
					{
						if (p.x >= ob.min.x && p.x <= ob.max.x && p.z >= ob.min.z && p.z <= ob.max.z)
						{
							hit = true;
							break;
						}
					}
					blocked[z * width + x] = hit;
				}
			}
		}

		void Resize(int nx0, int nz0, int nw, int nd)
		{
			bool[] nb = new bool[nw * nd];
			for (int z = 0; z < depth; z++)
			{
				for (int x = 0; x < width; x++)
				{
					nb[(z + z0 - nz0) * nw + (x + x0 - nx0)] = blocked[z * width + x];
				}
			}
			x0 = nx0;
			z0 = nz0;
			width = nw;
			depth = nd;
			blocked = nb;
		}

		Vector3 NodePosition(int x, int z)
		{
			return new Vector3((x0 + x + 0.5f) * nodeSize, groundY, (z0 + z + 0.5f) * nodeSize);
		}

		// The closest point of the node's square to p, at p's height.
		Vector3 ClosestOnNode(int node, Vector3 p)
		{
			Vector3 c = NodePosition(node % width, node / width);
			float h = nodeSize * 0.5f;
			return new Vector3(Mathf.Clamp(p.x, c.x - h, c.x + h), p.y, Mathf.Clamp(p.z, c.z - h, c.z + h));
		}

		// The walkable node nearest to p: square rings around the node under p, searched on past the first hit as far as a
		// nearer node can lie; -1 when none is walkable.
		int NearestWalkable(Vector3 p)
		{
			int cx = Math.Clamp(Floor(p.x / nodeSize) - x0, 0, width - 1);
			int cz = Math.Clamp(Floor(p.z / nodeSize) - z0, 0, depth - 1);
			int best = -1;
			float bestD = float.MaxValue;
			int lastRing = Math.Max(width, depth);
			for (int r = 0; r <= lastRing; r++)
			{
				for (int z = cz - r; z <= cz + r; z++)
				{
					for (int x = cx - r; x <= cx + r; x++)
					{
						if (Math.Max(Math.Abs(x - cx), Math.Abs(z - cz)) != r || x < 0 || z < 0 || x >= width || z >= depth)
						{
							continue;
						}
						int n = z * width + x;
						if (blocked[n])
						{
							continue;
						}
						Vector3 np = NodePosition(x, z);
						float d = (np.x - p.x) * (np.x - p.x) + (np.z - p.z) * (np.z - p.z);
						if (d < bestD)
						{
							bestD = d;
							best = n;
						}
					}
				}
				if (best >= 0 && lastRing > r * 3 / 2 + 1)
				{
					lastRing = r * 3 / 2 + 1;
				}
			}
			return best;
		}

		public void Search(Path p)
		{
			p.vectorPath.Clear();
			// With no graph scanned yet the whole plane is open, so the path is the straight line.
			if (!Scanned)
			{
				p.vectorPath.Add(p.startPoint);
				p.vectorPath.Add(p.endPoint);
				return;
			}
			int start = NearestWalkable(p.startPoint);
			int end = NearestWalkable(p.endPoint);
			if (start < 0 || end < 0)
			{
				p.error = true;
				return;
			}
			List<int> nodes = AStar(start, end);
			if (nodes == null)
			{
				p.error = true;
				return;
			}
			foreach (int n in nodes)
			{
				p.vectorPath.Add(NodePosition(n % width, n / width));
			}
			// The first and last nodes give way to the exact points, kept on their nodes.
			if (nodes.Count == 1)
			{
				p.vectorPath.Add(p.vectorPath[0]);
			}
			p.vectorPath[0] = ClosestOnNode(start, p.startPoint);
			p.vectorPath[p.vectorPath.Count - 1] = ClosestOnNode(end, p.endPoint);
		}

		// Eight neighbours; a diagonal step only where both sides it passes are open.
		List<int> AStar(int start, int end)
		{
			int count = width * depth;
			float[] g = new float[count];
			int[] parent = new int[count];
			bool[] closed = new bool[count];
			for (int i = 0; i < count; i++)
			{
				g[i] = float.MaxValue;
				parent[i] = -1;
			}
			int ex = end % width, ez = end / width;
			PriorityQueue<int, float> open = new PriorityQueue<int, float>();
			g[start] = 0f;
			open.Enqueue(start, Heuristic(start % width, start / width, ex, ez));
			while (open.Count > 0)
			{
				int n = open.Dequeue();
				if (closed[n])
				{
					continue;
				}
				if (n == end)
				{
					List<int> result = new List<int>();
					for (int c = end; c >= 0; c = parent[c])
					{
						result.Add(c);
					}
					result.Reverse();
					return result;
				}
				closed[n] = true;
				int nx = n % width, nz = n / width;
				for (int dz = -1; dz <= 1; dz++)
				{
					for (int dx = -1; dx <= 1; dx++)
					{
						if (dx == 0 && dz == 0)
						{
							continue;
						}
						int x = nx + dx, z = nz + dz;
						if (x < 0 || z < 0 || x >= width || z >= depth)
						{
							continue;
						}
						int m = z * width + x;
						if (blocked[m] || closed[m])
						{
							continue;
						}
						if (dx != 0 && dz != 0 && (blocked[nz * width + x] || blocked[z * width + nx]))
						{
							continue;
						}
						float cost = g[n] + (dx != 0 && dz != 0 ? 1.41421356f : 1f);
						if (cost < g[m])
						{
							g[m] = cost;
							parent[m] = n;
							open.Enqueue(m, cost + Heuristic(x, z, ex, ez));
						}
					}
				}
			}
			return null;
		}

		static int Floor(float f)
		{
			return (int)Math.Floor(f);
		}

		static int Ceil(float f)
		{
			return (int)Math.Ceiling(f);
		}

		// Octile distance in nodes.
		static float Heuristic(int x, int z, int ex, int ez)
		{
			int dx = Math.Abs(x - ex), dz = Math.Abs(z - ez);
			return Math.Max(dx, dz) + 0.41421356f * Math.Min(dx, dz);
		}
	}
}
