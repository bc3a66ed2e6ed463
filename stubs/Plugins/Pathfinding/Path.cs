// Stand-in for the A* pathfinding plug-in's Path: one search from a start to an end point and its result.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		// The waypoints: the start point, the centres of the nodes between, the end point.
		public List<Vector3> vectorPath = new List<Vector3>();
		public bool error;

		internal Vector3 startPoint;
		internal Vector3 endPoint;
		internal OnPathDelegate callback;
		internal Seeker seeker;

		internal Path(Vector3 start, Vector3 end, OnPathDelegate callback, Seeker seeker)
		{
			startPoint = start;
			endPoint = end;
			this.callback = callback;
			this.seeker = seeker;
		}

		// Paths are not pooled here, so there is nothing to hand back.
		public void Cleanup()
		{
		}
	}
}
