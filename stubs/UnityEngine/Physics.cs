// Stand-in for UnityEngine.Physics: a raycast hits only what lies under the player's finger.
// With the finger on an object of an asked layer, the ray hits that object; else it hits, at the world point under
// the finger, the collider of an asked layer that covers that point, or nothing. A camera's view axis, finger or none,
// hits, where it meets the ground (height 0), the collider of an asked layer there.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity, -1);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, -1);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			Vector3 p = Input.worldPoint;
			Vector3 v = p - origin;
			float along = Vector3.Dot(v, dir);
			// With the finger down, a ray through its point hits, or any ray from the main camera (a ray through the touch) but a
			// camera's view axis, which (finger or none) hits the ground (height 0) in the middle of the view of a camera above it.
			float off = (v - dir * along).magnitude;
			bool through = Input.down && along >= 0f && along <= maxDistance && off <= 0.5f + along * 0.02f;
			bool axis = !through && dir.y < 0f && origin.y > 0f && ViewAxis(origin, dir);
			Camera cam = Camera.main;
			if (!through && !axis && Input.down && cam != null && (origin - cam.transform.position).magnitude < 5f) through = true;
			if (axis)
			{
				p = origin - dir * (origin.y / dir.y);
				Collider ground = ColliderAt(p, layerMask);
				if (ground == null || (p - origin).magnitude > maxDistance) return false;
				hitInfo.point = p;
				hitInfo.distance = (p - origin).magnitude;
				hitInfo.collider = ground;
				return true;
			}
			if (!through) return false;
			hitInfo.point = p;
			hitInfo.distance = along;
			GameObject target = Input.target;
			if (target != null && target.activeInHierarchy && (layerMask & (1 << target.layer)) != 0)
			{
				Collider c = target.GetComponent<Collider>();
				if (c == null) c = target.AddComponent<BoxCollider>();
				hitInfo.collider = c;
				return true;
			}
			hitInfo.collider = ColliderAt(p, layerMask);
			if (hitInfo.collider == null)
			{
				hitInfo = new RaycastHit();
				return false;
			}
			return true;
		}

		// Whether the ray runs from a camera along its view.
		static bool ViewAxis(Vector3 origin, Vector3 dir)
		{
			foreach (Camera c in Object.FindObjectsOfType<Camera>())
				if ((origin - c.transform.position).magnitude < 5f && Vector3.Angle(dir, c.transform.forward) < 0.01f) return true;
			return false;
		}

		// The enabled collider on an asked layer whose box holds the point (seen from above), nearest first.
		static Collider ColliderAt(Vector3 p, int layerMask)
		{
			Collider best = null;
			float bestDist = float.MaxValue;
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if ((layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component comp in go.components)
				{
					Collider c = comp as Collider;
					if (c == null || c.destroyed) continue;
					if (!c.enabled || !go.activeInHierarchy) continue;
					Bounds b = c.bounds;
					if (p.x < b.min.x || p.x > b.max.x || p.z < b.min.z || p.z > b.max.z) continue;
					float d = new Vector2(b.center.x - p.x, b.center.z - p.z).sqrMagnitude;
					if (d < bestDist)
					{
						bestDist = d;
						best = c;
					}
				}
			}
			return best;
		}
	}
}
