// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file in the data folder, written on each change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value is stored with its kind: "i:", "f:" or "s:".
		static Dictionary<string, string> prefs;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		internal static void Reset()
		{
			prefs = null;
			loadedFrom = null;
		}

		static Dictionary<string, string> Prefs()
		{
			string path = FilePath;
			if (prefs != null && loadedFrom == path) return prefs;
			prefs = new Dictionary<string, string>();
			loadedFrom = path;
			if (File.Exists(path))
				prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? prefs;
			return prefs;
		}

		static void Write()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs()));
		}

		static string Get(string key, char kind)
		{
			string v;
			if (!Prefs().TryGetValue(key, out v) || v.Length < 2 || v[0] != kind) return null;
			return v.Substring(2);
		}

		static void Set(string key, char kind, string value)
		{
			// Each change is written to the file at once, unlike Unity, which writes preferences
			// to disk only on PlayerPrefs.Save or when the application quits.
			Prefs()[key] = kind + ":" + value;
			Write();
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, 'f');
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Set(key, 's', value ?? "");
		}

		public static bool HasKey(string key)
		{
			return Prefs().ContainsKey(key);
		}

		public static void DeleteAll()
		{
			Prefs().Clear();
			Write();
		}

	}
}
