// Stand-in for UnityEngine.Application: a Linux player; scene loads at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public static class Application
	{
		public static int targetFrameRate = -1;

		public static RuntimePlatform platform
		{
			// A fixed value in this stub; Unity reports the platform actually running.
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		// The data folder: the player (or a test) chooses it.
		public static string persistentDataPath
		{
			get
			{
				if (EngineLoop.dataFolder == null) EngineLoop.dataFolder = Path.Combine(Path.GetTempPath(), "player-data");
				Directory.CreateDirectory(EngineLoop.dataFolder);
				return EngineLoop.dataFolder;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string p = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static void LoadLevel(string name)
		{
			EngineLoop.pendingLevel = name;
		}

		public static void OpenURL(string url)
		{
			// Only logs the address in this stub, unlike Unity, which opens it in the browser.
			Debug.Log("OpenURL: " + url);
		}

	}
}
