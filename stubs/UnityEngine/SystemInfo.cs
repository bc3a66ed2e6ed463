// Stand-in for UnityEngine.SystemInfo: a device id kept in the data folder, so that it stays the same across runs.
using System;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(path).Trim();
			}
		}
	}
}
