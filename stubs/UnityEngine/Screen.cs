// Stand-in for UnityEngine.Screen and SleepTimeout: a fixed 960x640 landscape screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int sleepTimeout = SleepTimeout.SystemSetting;

		public static int width
		{
			get { return 960; }
		}

		public static int height
		{
			get { return 640; }
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
