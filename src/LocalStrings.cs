using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's texts by key, from the table of the chosen language (Resources/strings/en.txt, one
/// "KEY&lt;tab&gt;text" a line, "\n" for a line break), and the few short texts the code picks by
/// language number. The language is PlayerPrefs LANGUAGE, English unless set; a language with no
/// table of its own reads the English one.
/// </summary>
public static class LocalStrings
{
	public static int LANG = (int)Global.LANGUAGES.ENGLISH;
	// Suffix of the localized images and banners; the Japanese ones have none.
	public static string LANG_EXT = "_en";

	// Indexed by LANG.
	public static string[] unit_sec = { "秒", "s" };
	public static string[] unit_min = { "分", "m " };
	public static string[] uiscreengacha_mai = { "枚", " tickets" };
	public static string[] uiscreengacha_point = { "ギルドポイント：", "Guild points: " };

	static Dictionary<string, string> texts;

	public static void Init()
	{
		LANG = PlayerPrefs.GetInt("LANGUAGE", (int)Global.LANGUAGES.ENGLISH);
		LANG_EXT = (LANG == (int)Global.LANGUAGES.JAPANESE) ? "" : "_en";
		TextAsset table = null;
		if (LANG == (int)Global.LANGUAGES.JAPANESE) {
			table = Resources.Load("strings/ja") as TextAsset;
		}
		if (table == null) {
			table = Resources.Load("strings/en") as TextAsset;
		}
		texts = new Dictionary<string, string>();
		if (table == null) return;
		foreach (string line in table.text.Split('\n')) {
			int tab = line.IndexOf('\t');
			if (tab <= 0) continue;
			texts[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
		}
	}

	/// <summary>
	/// A key missing from the table gives the key itself, so the gap shows.
	/// </summary>
	public static string getText(string key)
	{
		if (texts == null) Init();
		string text;
		if (key != null && texts.TryGetValue(key, out text)) return text;
		return key;
	}
}
