// Stands in for Prime31's JSON classes (Prime31.Json, SimpleJson, JsonObject, JsonArray): a real
// JSON reader (handing on to System.Text.Json) and writer. Objects decode to JsonObject, arrays to
// JsonArray, whole numbers to long, other numbers to double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Prime31
{
	/// <summary>A JSON object: a string-keyed dictionary whose ToString() is its JSON text.</summary>
	public class JsonObject : Dictionary<string, object>
	{
		public JsonObject() { }

		public override string ToString()
		{
			return Json.encode(this);
		}
	}

	/// <summary>A JSON array: a list whose ToString() is its JSON text.</summary>
	public class JsonArray : List<object>
	{
		public JsonArray() { }

		public JsonArray(int capacity) : base(capacity) { }

		public override string ToString()
		{
			return Json.encode(this);
		}
	}

	public static class Json
	{
		/// <summary>Decodes JSON text to JsonObject, JsonArray, string, long, double, bool or null.
		/// Empty or malformed text gives null.</summary>
		public static object decode(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
				using (JsonDocument doc = JsonDocument.Parse(json, options))
					return FromElement(doc.RootElement);
			}
			catch (JsonException e)
			{
				UnityEngine.Debug.LogError("Json.decode: malformed JSON: " + e.Message);
				return null;
			}
		}

		/// <summary>Decodes JSON text to T: the decoded value itself when it is a T, otherwise the
		/// text is read into a new T by System.Text.Json (public fields and properties).</summary>
		public static T decode<T>(string json)
		{
			object value = decode(json);
			if (value == null)
				return default(T);
			if (value is T)
				return (T)value;
			var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, AllowTrailingCommas = true };
			return JsonSerializer.Deserialize<T>(json, options);
		}

		/// <summary>Encodes a value (dictionaries, lists, strings, numbers, bools, enums, null, or an
		/// object's public fields) as JSON text.</summary>
		public static string encode(object obj)
		{
			var sb = new StringBuilder();
			Write(sb, obj, 0);
			return sb.ToString();
		}

		static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JsonObject();
					foreach (JsonProperty p in e.EnumerateObject())
						o[p.Name] = FromElement(p.Value);
					return o;
				case JsonValueKind.Array:
					var a = new JsonArray(e.GetArrayLength());
					foreach (JsonElement item in e.EnumerateArray())
						a.Add(FromElement(item));
					return a;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
						return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		const int MaxDepth = 64;

		static void Write(StringBuilder sb, object value, int depth)
		{
			if (depth > MaxDepth)
				throw new InvalidOperationException("Json.encode: nesting deeper than " + MaxDepth + " (a cycle?)");

			if (value == null)
			{
				sb.Append("null");
				return;
			}
			switch (value)
			{
				case string s:
					WriteString(sb, s);
					return;
				case char c:
					WriteString(sb, c.ToString());
					return;
				case bool b:
					sb.Append(b ? "true" : "false");
					return;
				case Enum en:
					sb.Append(Convert.ToInt64(en, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
					return;
				case float f:
					WriteReal(sb, f, f.ToString("R", CultureInfo.InvariantCulture));
					return;
				case double d:
					WriteReal(sb, d, d.ToString("R", CultureInfo.InvariantCulture));
					return;
				case decimal m:
					sb.Append(m.ToString(CultureInfo.InvariantCulture));
					return;
				case sbyte _: case byte _: case short _: case ushort _:
				case int _: case uint _: case long _: case ulong _:
					sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
					return;
				case IDictionary dict:
					sb.Append('{');
					bool first = true;
					foreach (DictionaryEntry entry in dict)
					{
						if (!first) sb.Append(',');
						first = false;
						WriteString(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						sb.Append(':');
						Write(sb, entry.Value, depth + 1);
					}
					sb.Append('}');
					return;
				case IEnumerable list:
					sb.Append('[');
					bool firstItem = true;
					foreach (object item in list)
					{
						if (!firstItem) sb.Append(',');
						firstItem = false;
						Write(sb, item, depth + 1);
					}
					sb.Append(']');
					return;
			}

			// Any other object: its public instance fields, as a JSON object.
			sb.Append('{');
			bool firstField = true;
			foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!firstField) sb.Append(',');
				firstField = false;
				WriteString(sb, field.Name);
				sb.Append(':');
				Write(sb, field.GetValue(value), depth + 1);
			}
			sb.Append('}');
		}

		static void WriteReal(StringBuilder sb, double value, string text)
		{
			// JSON has no NaN or infinity.
			if (double.IsNaN(value) || double.IsInfinity(value))
				sb.Append("null");
			else
				sb.Append(text);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}

	/// <summary>Prime31's SimpleJson entry point: the same reader and writer as Json.</summary>
	public static class SimpleJson
	{
		public static T decode<T>(string json)
		{
			return Json.decode<T>(json);
		}
	}
}
