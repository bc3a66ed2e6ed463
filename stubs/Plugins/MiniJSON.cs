// Stand-in for MiniJSON: JSON text to and from Dictionary<string,object>, List<object>, long, double, bool, string and null, through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Returns null for null, empty or malformed text.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					// A repeated key keeps its last value.
					dict[p.Name] = ToObject(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				// A number without a fraction or exponent is a long, any other a double.
				string raw = e.GetRawText();
				long l;
				if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
				{
					return l;
				}
				return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(w, obj);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		// Lists and dictionaries nest; other values that are not numbers, bools or strings go as their ToString text.
		static void Write(Utf8JsonWriter w, object v)
		{
			if (v == null)
			{
				w.WriteNullValue();
			}
			else if (v is string)
			{
				w.WriteStringValue((string)v);
			}
			else if (v is bool)
			{
				w.WriteBooleanValue((bool)v);
			}
			else if (v is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)v)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (v is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry de in (IDictionary)v)
				{
					w.WritePropertyName(de.Key.ToString());
					Write(w, de.Value);
				}
				w.WriteEndObject();
			}
			else if (v is char)
			{
				w.WriteStringValue(v.ToString());
			}
			else if (v is float)
			{
				w.WriteNumberValue((float)v);
			}
			else if (v is int || v is long || v is short || v is sbyte || v is byte || v is uint || v is ushort)
			{
				w.WriteNumberValue(Convert.ToInt64(v));
			}
			else if (v is ulong)
			{
				w.WriteNumberValue((ulong)v);
			}
			else if (v is double || v is decimal)
			{
				w.WriteNumberValue(Convert.ToDouble(v));
			}
			else
			{
				w.WriteStringValue(v.ToString());
			}
		}
	}
}
