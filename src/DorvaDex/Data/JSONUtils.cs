using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorvaDex.Data
{
	/// <summary>
	/// Readers of JSON values. Each takes a null object, a missing field or a JSON null as absent
	/// and returns the default. Numbers may also come as strings ("12").
	/// </summary>
	public static class JSONUtils
	{
		private static JSONObject Field(JSONObject json, string key)
		{
			JSONObject field = json == null ? null : json.GetField(key);
			return field == null || field.type == JSONObject.Type.NULL ? null : field;
		}

		private static bool ToDouble(JSONObject json, out double value)
		{
			// NUMBER uses the parsed n, and BOOL counts as 1 or 0. A STRING must parse in the
			// invariant culture, so "1.5" succeeds and "1,5" fails. OBJECT and ARRAY nodes give
			// false.
			value = 0;
			if (json == null)
			{
				return false;
			}
			if (json.type == JSONObject.Type.NUMBER)
			{
				value = json.n;
			}
			else if (json.type == JSONObject.Type.BOOL)
			{
				value = json.b ? 1 : 0;
			}
			else
			{
				return json.type == JSONObject.Type.STRING && double.TryParse(json.baseString, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
			}
			return true;
		}

		public static int OwnToJSONInt(this JSONObject json, int defaultValue = 0)
		{
			double value;
			// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
			return ToDouble(json, out value) ? (int)value : defaultValue;
		}

		public static string OwnToJSONString(this JSONObject json, string defaultValue = "")
		{
			// Going through StringValue, objects and arrays come back as their JSON text and bools
			// as "true" or "false".
			return json == null || json.type == JSONObject.Type.NULL ? defaultValue : json.StringValue;
		}

		public static int ToJSONInt(this JSONObject json, string key, int defaultValue = 0)
		{
			return OwnToJSONInt(Field(json, key), defaultValue);
		}

		public static long ToJSONLong(this JSONObject json, string key, long defaultValue = 0)
		{
			JSONObject field = Field(json, key);
			long value;
			if (field != null && long.TryParse(field.baseString, out value))
			{
				return value;
			}
			double d;
			return ToDouble(field, out d) ? (long)d : defaultValue;
		}

		public static float ToJSONFloat(this JSONObject json, string key, float defaultValue = 0)
		{
			double value;
			return ToDouble(Field(json, key), out value) ? (float)value : defaultValue;
		}

		public static bool ToJSONBool(this JSONObject json, string key, bool defaultValue = false)
		{
			JSONObject field = Field(json, key);
			if (field != null && field.type == JSONObject.Type.STRING && bool.TryParse(field.baseString, out bool b))
			{
				return b;
			}
			double value;
			return ToDouble(field, out value) ? value != 0 : defaultValue;
		}

		public static string ToJSONString(this JSONObject json, string key, string defaultValue = "")
		{
			return OwnToJSONString(Field(json, key), defaultValue);
		}

		/// <summary>
		/// The values of an array (or object) field; an empty list when the field is missing.
		/// </summary>
		public static List<int> ToJSONIntList(this JSONObject json, string key)
		{
			return Items(json, key).Select(item => item.OwnToJSONInt()).ToList();
		}

		public static List<string> ToJSONStringList(this JSONObject json, string key)
		{
			return Items(json, key).Select(item => item.OwnToJSONString()).ToList();
		}

		private static List<JSONObject> Items(JSONObject json, string key)
		{
			JSONObject field = Field(json, key);
			// Returns the field's own child list, not a copy; both callers only project it into
			// new lists. For an object field the values come in key order.
			return field == null ? new List<JSONObject>() : field.list;
		}

		/// <summary>
		/// An object's fields as text, or an array's items keyed "0", "1", ...; null for a null
		/// object.
		/// </summary>
		public static Dictionary<string, string> ToDictionary(this JSONObject json)
		{
			if (json == null)
			{
				return null;
			}
			Dictionary<string, string> result = new Dictionary<string, string>();
			for (int i = 0; i < json.list.Count; i++)
			{
				// Values go through OwnToJSONString, so a JSON null item becomes "" and a nested
				// value becomes its JSON text. With duplicate keys the last one wins.
				result[json.type == JSONObject.Type.OBJECT ? json.keys[i] : i.ToString()] = OwnToJSONString(json.list[i]);
			}
			return result;
		}
	}
}
