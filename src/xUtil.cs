using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ex2D.Detail;

/// <summary>
/// Helpers of the GUI: sprite alpha over a tree of objects, text wrapping, time strings, layers
/// and texture downloads. SetExAlpha and SetLayerDeep also read as methods of the object.
/// </summary>
public static class xUtil
{
	/// <summary>Records the alpha of every sprite and label under go, to fade them later with SetExAlpha.</summary>
	public static void SetInitGUIColors(GameObject go, ref Dictionary<GameObject, float> saved)
	{
		if (go == null) {
			return;
		}
		if (saved == null) {
			saved = new Dictionary<GameObject, float>();
		}
		Dictionary<GameObject, float> dict = saved;
		Walk(go.transform, (GameObject o) => {
			float a;
			if (GetAlpha(o, out a)) {
				dict[o] = a;
			}
		});
	}

	/// <summary>Sets the alpha of every sprite and label under go.</summary>
	public static void SetExAlpha(this GameObject go, float alpha)
	{
		SetExAlpha(go, alpha, null);
	}

	/// <summary>
	/// Sets the alpha of every sprite and label under go; where saved holds an object's own alpha,
	/// alpha scales it.
	/// </summary>
	public static void SetExAlpha(this GameObject go, float alpha, Dictionary<GameObject, float> saved)
	{
		if (go == null) {
			return;
		}
		Walk(go.transform, (GameObject o) => {
			float a = alpha;
			float own;
			if (saved != null && saved.TryGetValue(o, out own)) {
				a = own * alpha;
			}
			SetAlpha(o, a);
		});
	}

	// The object and everything under it. GetComponents, unlike GetComponentsInChildren, does not
	// add a missing component to a placeholder.
	static void Walk(Transform t, Action<GameObject> act)
	{
		act(t.gameObject);
		for (int i = 0; i < t.childCount; i++) {
			Walk(t.GetChild(i), act);
		}
	}

	static bool GetAlpha(GameObject o, out float a)
	{
		foreach (exSpriteBase s in o.GetComponents<exSpriteBase>()) {
			a = s.color.a;
			return true;
		}
		foreach (shadowText s in o.GetComponents<shadowText>()) {
			a = s.fColor.a;
			return true;
		}
		a = 1f;
		return false;
	}

	static void SetAlpha(GameObject o, float a)
	{
		foreach (exSpriteBase s in o.GetComponents<exSpriteBase>()) {
			Color c = s.color;
			c.a = a;
			s.color = c;
		}
		foreach (shadowText s in o.GetComponents<shadowText>()) {
			Color f = s.fColor;
			f.a = a;
			s.fColor = f;
			Color sh = s.sColor;
			sh.a = a;
			s.sColor = sh;
		}
	}

	/// <summary>Puts t and everything under it on the layer.</summary>
	public static void SetLayerDeep(this Transform t, int layer)
	{
		Walk(t, (GameObject o) => { o.layer = layer; });
	}

	/// <summary>Shows the named sprite of the atlas on the sprite; a null atlas keeps the sprite's own.</summary>
	public static void SetAtlasSprite(exSprite spr, string name, exAtlas atlas)
	{
		if (spr == null) {
			return;
		}
		if (atlas != null) {
			spr.atlas = atlas;
		}
		spr.spriteName = name;
	}

	public static int CountLines(string text)
	{
		if (string.IsNullOrEmpty(text)) {
			return 0;
		}
		int n = 1;
		foreach (char c in text) {
			if (c == '\n') {
				n++;
			}
		}
		return n;
	}

	/// <summary>
	/// Wraps text into lines of at most width columns. With halfWidthHalf a half-width character
	/// (ASCII, half-width kana) takes half a column, so width counts full-width characters. With
	/// keepBreaks the text's own line breaks stay, else they become spaces. A line is broken after
	/// its last space when it has one, so words stay whole. With cutOff the text ends after
	/// maxLines lines.
	/// </summary>
	public static string ResolveTextSize(string text, int width, int maxLines, bool halfWidthHalf = true, bool keepBreaks = true, bool cutOff = false)
	{
		if (string.IsNullOrEmpty(text)) {
			return string.Empty;
		}
		text = text.Replace("\r\n", "\n");
		if (!keepBreaks) {
			text = text.Replace('\n', ' ');
		}
		List<string> lines = new List<string>();
		foreach (string para in text.Split('\n')) {
			StringBuilder line = new StringBuilder();
			float cols = 0f;
			int lastSpace = -1;
			foreach (char c in para) {
				float w = (halfWidthHalf && IsHalfWidth(c)) ? 0.5f : 1f;
				if (cols + w > width && line.Length > 0) {
					if (c != ' ' && lastSpace > 0) {
						// Moves the unfinished word down to the next line.
						string rest = line.ToString(lastSpace + 1, line.Length - lastSpace - 1);
						lines.Add(line.ToString(0, lastSpace));
						line.Length = 0;
						line.Append(rest);
						cols = Columns(rest, halfWidthHalf);
					} else {
						lines.Add(line.ToString().TrimEnd(' '));
						line.Length = 0;
						cols = 0f;
					}
					lastSpace = -1;
					if (c == ' ' && line.Length == 0) {
						continue;
					}
				}
				if (c == ' ') {
					lastSpace = line.Length;
				}
				line.Append(c);
				cols += w;
			}
			lines.Add(line.ToString());
		}
		if (cutOff && lines.Count > maxLines) {
			lines.RemoveRange(maxLines, lines.Count - maxLines);
		}
		return string.Join("\n", lines.ToArray());
	}

	static bool IsHalfWidth(char c)
	{
		return c < 0x0100 || (c >= 0xFF61 && c <= 0xFF9F);
	}

	static float Columns(string s, bool halfWidthHalf)
	{
		float n = 0f;
		foreach (char c in s) {
			n += (halfWidthHalf && IsHalfWidth(c)) ? 0.5f : 1f;
		}
		return n;
	}

	/// <summary>Seconds as H:MM:SS (0:00:00 for a time that has passed).</summary>
	public static string GetTimeRemainString(int seconds)
	{
		if (seconds < 0) {
			seconds = 0;
		}
		return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
	}

	/// <summary>Seconds as H:MM, or as H:MM:SS with showSeconds.</summary>
	public static string GetTimeRemainString2(float seconds, bool showSeconds = false)
	{
		int s = seconds < 0f ? 0 : (int)seconds;
		if (showSeconds) {
			return GetTimeRemainString(s);
		}
		return string.Format("{0}:{1:00}", s / 3600, (s / 60) % 60);
	}

	/// <summary>
	/// Downloads the picture at url onto go's material (a copy of it, so the shared material stays),
	/// then calls onFinish. Run it as a coroutine.
	/// </summary>
	public static IEnumerator LoadTexFromURL(string url, GameObject go, Action onFinish)
	{
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null && www.texture != null && go != null) {
			Renderer r = go.GetComponent<Renderer>();
			if (r != null) {
				Material m = new Material(r.sharedMaterial);
				m.mainTexture = www.texture;
				r.material = m;
			}
		}
		if (onFinish != null) {
			onFinish();
		}
	}

	/// <summary>
	/// The local file name under which a downloaded asset is kept. The key stands for the shipped
	/// name scrambling, which is not reproduced: the name is kept as it is.
	/// </summary>
	public static string encrypt_str(string name, string key)
	{
		return name;
	}
}
