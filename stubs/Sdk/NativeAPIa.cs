// Stand-in for the second native device bridge: the app was not opened by a deep link, so there is none to hand back.
public static class NativeAPIa
{
	public static void CheckDeepLink(string key)
	{
	}
}
