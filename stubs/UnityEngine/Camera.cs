// Stand-in for UnityEngine.Camera: keeps its lens settings and projects points with real maths; nothing is rendered.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		static Camera mainCache;
		static int mainCacheFrame = -1;

		// The first enabled camera tagged "MainCamera", else the first enabled camera.
		public static Camera main
		{
			get
			{
				if (mainCacheFrame == Time.frameCount && mainCache != null && mainCache.isActiveAndEnabled) return mainCache;
				Camera first = null, tagged = null;
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (!c.enabled) continue;
					if (first == null) first = c;
					if (c.CompareTag("MainCamera"))
					{
						tagged = c;
						break;
					}
				}
				mainCache = tagged != null ? tagged : first;
				mainCacheFrame = Time.frameCount;
				return mainCache;
			}
		}

		// Every camera renders to the whole screen.
		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		public float aspect
		{
			get { return (float)pixelWidth / pixelHeight; }
		}

		// Half the view's height at one unit in front of the camera.
		float HalfHeightAt1
		{
			get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
		}

		// x and y from 0 to 1 across the view, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfH = orthographic ? orthographicSize : HalfHeightAt1 * p.z;
			float halfW = halfH * aspect;
			return new Vector3(0.5f + 0.5f * p.x / halfW, 0.5f + 0.5f * p.y / halfH, p.z);
		}

		// Pixels from the bottom left corner, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		// The ray from the near plane through a screen point (z is ignored).
		public Ray ScreenPointToRay(Vector3 position)
		{
			Transform t = transform;
			float vx = position.x / pixelWidth * 2f - 1f;
			float vy = position.y / pixelHeight * 2f - 1f;
			if (orthographic)
			{
				Vector3 local = new Vector3(vx * orthographicSize * aspect, vy * orthographicSize, nearClipPlane);
				return new Ray(t.position + t.rotation * local, t.rotation * Vector3.forward);
			}
			float halfH = HalfHeightAt1;
			Vector3 dir = t.rotation * new Vector3(vx * halfH * aspect, vy * halfH, 1f);
			return new Ray(t.position + dir * nearClipPlane, dir);
		}
	}
}
