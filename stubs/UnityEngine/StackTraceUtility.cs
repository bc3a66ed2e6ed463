// Stand-in for UnityEngine.StackTraceUtility.
namespace UnityEngine
{
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace()
		{
			// Gives the .NET trace format, not Unity's.
			return new System.Diagnostics.StackTrace(1, true).ToString();
		}
	}
}
