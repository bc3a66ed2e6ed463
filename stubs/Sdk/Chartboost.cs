// Stand-in for the Chartboost ad SDK: never initialised, shows no ad.
#pragma warning disable 0067
using System;

namespace ChartboostSDK
{
	public static class Chartboost
	{
		public static event Action<bool> didInitialize;

		public static bool isInitialized()
		{
			return false;
		}
	}
}
