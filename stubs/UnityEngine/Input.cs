// Stand-in for UnityEngine.Input: one finger, put down, moved and lifted only by the player's input lines, or two for
// a pinch. The mouse mirrors the one finger, as Unity does on a touch screen.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None = 0,
		A = 97,
	}

	public static class Input
	{
		static bool fingerOn;
		static TouchPhase phase;
		static Vector2 lastScreen;
		static Vector2 delta;

		// The world point under the finger and the object it was put on (null when dragged off into the world).
		internal static Vector3 worldPoint;
		internal static GameObject target;

		// A pinch: two fingers on the screen, on nothing of the world (raycasts hit nothing): the first a quarter of
		// the width in, the second gap pixels to its right (half the width at first).
		static bool pinchOn;
		static TouchPhase pinchPhase;
		static float gap, gapDelta;

		internal static bool down
		{
			get { return fingerOn; }
		}

		internal static void Reset()
		{
			fingerOn = false;
			pinchOn = false;
			target = null;
		}

		internal static void FingerDown(GameObject on, Vector3 point)
		{
			fingerOn = true;
			phase = TouchPhase.Began;
			target = on;
			worldPoint = point;
			lastScreen = ScreenPoint();
			delta = Vector2.zero;
		}

		internal static void FingerMove(Vector3 point)
		{
			if (!fingerOn) return;
			Vector2 before = ScreenPoint();
			worldPoint = point;
			phase = TouchPhase.Moved;
			delta = ScreenPoint() - before;
		}

		internal static void FingerUp()
		{
			if (!fingerOn) return;
			phase = TouchPhase.Ended;
			delta = Vector2.zero;
		}

		internal static void PinchDown()
		{
			pinchOn = true;
			pinchPhase = TouchPhase.Began;
			gap = Screen.width / 2f;
			gapDelta = 0f;
		}

		internal static void PinchMove(float by)
		{
			if (!pinchOn) return;
			pinchPhase = TouchPhase.Moved;
			// Closing fingers stop where they meet.
			if (by < -gap) by = -gap;
			gap += by;
			gapDelta = by;
		}

		internal static void PinchUp()
		{
			if (!pinchOn) return;
			pinchPhase = TouchPhase.Ended;
			gapDelta = 0f;
		}

		// After each frame: a begun or moved finger rests, a lifted one is gone.
		internal static void EndFrame()
		{
			if (pinchOn)
			{
				pinchOn = pinchPhase != TouchPhase.Ended;
				pinchPhase = TouchPhase.Stationary;
				gapDelta = 0f;
			}
			if (!fingerOn) return;
			if (phase == TouchPhase.Ended)
			{
				fingerOn = false;
				target = null;
			}
			else
			{
				phase = TouchPhase.Stationary;
				delta = Vector2.zero;
			}
		}

		static Vector2 ScreenPoint()
		{
			Camera cam = Camera.main;
			if (cam == null) return new Vector2(Screen.width / 2f, Screen.height / 2f);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}

		public static int touchCount
		{
			get { return pinchOn ? 2 : fingerOn ? 1 : 0; }
		}

		public static Touch GetTouch(int index)
		{
			Touch t = new Touch();
			if (pinchOn && (index == 0 || index == 1))
			{
				t.fingerId = index;
				t.position = new Vector2(Screen.width / 4f + index * gap, Screen.height / 2f);
				t.deltaPosition = new Vector2(index * gapDelta, 0f);
				t.deltaTime = Time.deltaTime;
				t.tapCount = 1;
				t.phase = index == 0 && pinchPhase == TouchPhase.Moved ? TouchPhase.Stationary : pinchPhase;
				return t;
			}
			if (!fingerOn || index != 0) return t;
			t.fingerId = 0;
			t.position = ScreenPoint();
			t.deltaPosition = delta;
			t.deltaTime = Time.deltaTime;
			t.tapCount = 1;
			t.phase = phase;
			return t;
		}

		public static Vector3 mousePosition
		{
			get
			{
				Vector2 p = fingerOn ? ScreenPoint() : lastScreen;
				return new Vector3(p.x, p.y, 0f);
			}
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && fingerOn;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && fingerOn && phase == TouchPhase.Began;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && fingerOn && phase == TouchPhase.Ended;
		}

		// No keyboard, mouse wheel or joystick on the player.
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

	}
}
