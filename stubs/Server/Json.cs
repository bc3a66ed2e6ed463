// Part of the game server stand-in: JSON in the plain object shapes the client's MiniJSON gives (dictionaries, lists, long, double, string, bool).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Server
{
	public static class Json
	{
		public static object Parse(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				return Read(doc.RootElement);
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Read(p.Value);
				return d;
			case JsonValueKind.Array:
				List<object> l = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) l.Add(Read(x));
				return l;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long n;
				// An integer too large for a long comes back here as a double. MiniJSON instead
				// parses a number with no decimal point as a long, and gives 0 when that parse
				// fails.
				if (e.TryGetInt64(out n)) return n;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		public static string Write(object o)
		{
			MemoryStream ms = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(w, o);
			}
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void Write(Utf8JsonWriter w, object o)
		{
			if (o == null) { w.WriteNullValue(); return; }
			if (o is string) { w.WriteStringValue((string)o); return; }
			if (o is bool) { w.WriteBooleanValue((bool)o); return; }
			if (o is int) { w.WriteNumberValue((int)o); return; }
			if (o is long) { w.WriteNumberValue((long)o); return; }
			if (o is uint) { w.WriteNumberValue((uint)o); return; }
			if (o is float) { w.WriteNumberValue((double)(float)o); return; }
			if (o is double) { w.WriteNumberValue((double)o); return; }
			IDictionary dic = o as IDictionary;
			if (dic != null)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry kv in dic)
				{
					w.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
					Write(w, kv.Value);
				}
				w.WriteEndObject();
				return;
			}
			IEnumerable list = o as IEnumerable;
			if (list != null)
			{
				w.WriteStartArray();
				foreach (object x in list) Write(w, x);
				w.WriteEndArray();
				return;
			}
			w.WriteStringValue(Convert.ToString(o, CultureInfo.InvariantCulture));
		}

		// Deep copy, so that a master entry can be handed out and extended without touching the master.
		public static object Copy(object o)
		{
			Dictionary<string, object> d = o as Dictionary<string, object>;
			if (d != null)
			{
				Dictionary<string, object> c = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> kv in d) c[kv.Key] = Copy(kv.Value);
				return c;
			}
			List<object> l = o as List<object>;
			if (l != null)
			{
				List<object> c = new List<object>();
				foreach (object x in l) c.Add(Copy(x));
				return c;
			}
			return o;
		}

		public static int Int(object o)
		{
			if (o == null) return 0;
			if (o is long) return (int)(long)o;
			if (o is int) return (int)o;
			if (o is double) return (int)(double)o;
			int n;
			double f;
			string s = Convert.ToString(o, CultureInfo.InvariantCulture);
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return (int)f;
			return 0;
		}

		public static double Num(object o)
		{
			if (o == null) return 0;
			if (o is long) return (long)o;
			if (o is double) return (double)o;
			double f;
			double.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out f);
			return f;
		}

		public static string Str(object o)
		{
			if (o == null) return "";
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		public static Dictionary<string, object> Obj(object o)
		{
			return o as Dictionary<string, object>;
		}

		public static List<object> List(object o)
		{
			List<object> l = o as List<object>;
			return l != null ? l : new List<object>();
		}
	}
}
