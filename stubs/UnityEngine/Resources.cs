// Stand-in for UnityEngine.Resources: files under src/Resources/ (copied beside the program) come back as TextAssets;
// every other asset is a blank placeholder of its kind, the same object on each load of a path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			loaded.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
			Object o;
			if (loaded.TryGetValue(key, out o) && o) return o;
			o = LoadNew(path, systemTypeInstance);
			loaded[key] = o;
			return o;
		}

		static Object LoadNew(string path, Type type)
		{
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (type == null || type == typeof(Object) || type == typeof(TextAsset))
			{
				string file = FindFile(path);
				if (file != null)
				{
					TextAsset t = new TextAsset();
					t.name = last;
					t.bytes = File.ReadAllBytes(file);
					return t;
				}
			}
			if (type == null || type == typeof(Object)) type = KindOf(path);
			if (type == typeof(GameObject))
			{
				GameObject go = Placeholders.Make(last, true);
				if (EngineLoop.prefabValues != null) EngineLoop.prefabValues(path, go);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type)) return Placeholders.Make(last, true).GetComponent(type);
			return Placeholders.CreateBlank(type, last);
		}

		// What a missing asset is, from the folder it is kept in.
		static Type KindOf(string path)
		{
			if (path.StartsWith("images/")) return typeof(Texture2D);
			if (path.StartsWith("sound/")) return typeof(AudioClip);
			if (path.StartsWith("tutorial/") || path.StartsWith("debugdata/")) return typeof(TextAsset);
			return typeof(GameObject);
		}

		// The file at that path, as given or with any extension.
		static string FindFile(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(full)) return full;
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(full);
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == name) return f;
			return null;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	public class TextAsset : Object
	{
		public byte[] bytes = new byte[0];

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}
	}
}
