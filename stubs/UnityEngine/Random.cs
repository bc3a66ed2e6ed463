// Stand-in for UnityEngine.Random: one shared generator for the game.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		// Inclusive of both ends.
		public static float Range(float min, float max)
		{
			return min + (float)rng.NextDouble() * (max - min);
		}

		// max is exclusive; an empty range gives min.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return rng.Next(min, max);
		}

		public static float value { get { return (float)rng.NextDouble(); } }
	}
}
