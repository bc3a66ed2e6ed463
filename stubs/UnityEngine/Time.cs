// Stand-in for UnityEngine.Time: every frame lasts 1/60 s of game time.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;

		public static float deltaTime
		{
			get { return timeScale / 60f; }
		}

		public static float time
		{
			get { return EngineLoop.time; }
		}

		public static int frameCount
		{
			get { return EngineLoop.frame; }
		}
	}
}
