// Stand-in for the A* pathfinding plug-in's AstarPath: the scene's path processor; keeps a grid graph and answers queued paths each frame.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
	static AstarPath instance;

	// The scene's processor; a scene without one gets one, as every scene that walks characters has it.
	public static AstarPath active
	{
		get
		{
			if (instance == null)
			{
				instance = new GameObject("AstarPath").AddComponent<AstarPath>();
			}
			return instance;
		}
	}

	GridGraph graph = new GridGraph();
	Queue<Path> queue = new Queue<Path>();

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	// Rescans the nodes inside the bounds against the colliders standing there; the graph grows to cover them.
	public void UpdateGraphs(Bounds bounds)
	{
		graph.Update(bounds);
	}

	internal void QueuePath(Path p)
	{
		queue.Enqueue(p);
	}

	// The paths asked for before this frame, one at a time, so that a callback that throws leaves the rest for the next
	// frame and a path asked for in a callback waits for the next one.
	void Update()
	{
		for (int n = queue.Count; n > 0 && queue.Count > 0; n--)
		{
			Path p = queue.Dequeue();
			if (p.seeker == null || p.seeker.pending != p)
			{
				continue;
			}
			p.seeker.pending = null;
			graph.Search(p);
			if (p.callback != null)
			{
				p.callback(p);
			}
		}
	}
}
