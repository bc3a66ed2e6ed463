// Stand-in for UnityEngine.Caching: no asset bundle cache to clean on the player.
namespace UnityEngine
{
	public static class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}
