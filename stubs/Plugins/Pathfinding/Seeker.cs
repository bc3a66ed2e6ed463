// Stand-in for the A* pathfinding plug-in's Seeker: asks AstarPath for a path and gets the answer back in a later frame.
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
		internal Path pending;

		// A new request replaces one still waiting: the replaced path's callback is never called.
		public void StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			pending = new Path(start, end, callback, this);
			AstarPath.active.QueuePath(pending);
		}
	}
}
