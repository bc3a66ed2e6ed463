// Stand-in for the Tapjoy ad SDK: never connects, so its connect events never fire.
#pragma warning disable 0067
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static event Action OnConnectSuccess;
		public static event Action OnConnectFailure;
	}
}
