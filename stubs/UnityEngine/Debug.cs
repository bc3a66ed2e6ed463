// Stand-in for UnityEngine.Debug: writes the log to standard output.
using System;
using System.Text;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("warning: " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("error: " + message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		// The reflection frames of the stand-in's message calls are left out of the trace.
		public static void LogException(Exception exception)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string line in exception.ToString().Split('\n'))
				if (!line.TrimStart().StartsWith("at System.Reflection.")) sb.Append(line.TrimEnd('\r')).Append('\n');
			Console.Write("exception: " + sb);
			EngineLoop.exceptions++;
		}
	}
}
