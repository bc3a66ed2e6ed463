using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Base of every parsed server answer. MiniJSON hands values over as long, double, bool, string,
/// null, List&lt;object&gt; or Dictionary&lt;string,object&gt;; the To* helpers accept all of them
/// and numeric strings.
/// </summary>
public class DataObject
{
	// Never null, so callers can read error.Length directly.
	public string error = string.Empty;

	public DataObject()
	{
	}

	public virtual void Init()
	{
	}

	public virtual void DebugData()
	{
	}

	public virtual void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	public virtual void ProcessObject(object obj)
	{
	}

	public string GetError()
	{
		return error != null ? error : string.Empty;
	}

	public static int ToInt(object o)
	{
		if (o == null) return 0;
		if (o is bool) return (bool)o ? 1 : 0;
		if (o is string)
		{
			string s = ((string)o).Trim();
			int i;
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
			return 0;
		}
		if (o is double || o is float) return (int)Convert.ToDouble(o);
		return Convert.ToInt32(o);
	}

	public static float ToFloat(object o)
	{
		if (o == null) return 0f;
		if (o is bool) return (bool)o ? 1f : 0f;
		if (o is string)
		{
			float f;
			if (float.TryParse(((string)o).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
			return 0f;
		}
		return Convert.ToSingle(o);
	}

	public static string ToString(object o)
	{
		if (o == null) return string.Empty;
		if (o is string) return (string)o;
		if (o is bool) return (bool)o ? "true" : "false";
		return Convert.ToString(o, CultureInfo.InvariantCulture);
	}

	public static int[] ToIntArray(object o)
	{
		return ToIntList(o).ToArray();
	}

	public static List<int> ToIntList(object o)
	{
		List<int> l = new List<int>();
		List<object> src = o as List<object>;
		if (src != null)
		{
			for (int i = 0; i < src.Count; i++)
				l.Add(ToInt(src[i]));
		}
		return l;
	}

	public static float[] ToFloatArray(object o)
	{
		List<object> src = o as List<object>;
		if (src == null) return new float[0];
		float[] a = new float[src.Count];
		for (int i = 0; i < src.Count; i++)
			a[i] = ToFloat(src[i]);
		return a;
	}

	/// <summary>
	/// A JSON object with every value turned into a string (the outcome flags, the gacha draws).
	/// </summary>
	public static Dictionary<string, string> ToDictionary(object o)
	{
		Dictionary<string, string> r = new Dictionary<string, string>();
		Dictionary<string, object> d = o as Dictionary<string, object>;
		if (d != null)
		{
			foreach (KeyValuePair<string, object> kv in d)
				r[kv.Key] = ToString(kv.Value);
		}
		return r;
	}
}
