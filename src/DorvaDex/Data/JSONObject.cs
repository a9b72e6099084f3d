/*
 * Parses JSON text by recursive descent into a tree of nodes, and the node's type decides which of
 * baseString, n, b and list holds its value. The constructor runs Parse from the first character
 * and then allows only whitespace after the value. Any exception on the way makes the node NULL
 * and empties its children: a bad character, a bad number, or reading past the end of the text.
 * GetField and SetField work on the parallel keys and list. JSONUtils and MiniJSON read the
 * internal n and b directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DorvaDex.Data
{
	/// <summary>
	/// A JSON tree parsed from text and printed back by ToString. Objects and arrays keep their
	/// children in list (objects also keep keys, in the same order); each child knows the Key it
	/// sits under. Text that is not JSON gives a NULL object.
	/// </summary>
	public class JSONObject
	{
		public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

		/// <summary>
		/// A node built with the empty constructor is NULL, because NULL is the first value of
		/// Type.
		/// </summary>
		internal Type type;
		public List<JSONObject> list = new List<JSONObject>();
		public List<string> keys = new List<string>();
		/// <summary>
		/// The value of a string, the text of a number, or the source text of a parsed object or
		/// array.
		/// </summary>
		public string baseString;
		/// <summary>
		/// Numeric value of a NUMBER node, set once in Parse; b holds the value of a BOOL node.
		/// </summary>
		internal double n;
		internal bool b;

		/// <summary>
		/// Set by Parse for object members and by SetField; array items keep a null Key.
		/// </summary>
		public string Key { get; private set; }

		public JSONObject()
		{
		}

		public JSONObject(Type type)
		{
			this.type = type;
		}

		public JSONObject(string text)
		{
			int i = 0;
			try
			{
				Parse(text, ref i);
				SkipSpace(text, ref i);
				// Trailing non-space text rejects the whole input, so "1 2" gives NULL rather than
				// 1.
				if (i < text.Length)
				{
					throw new FormatException();
				}
			}
			catch (Exception)
			{
				type = Type.NULL;
				list.Clear();
				keys.Clear();
			}
		}

		public int numChildren { get { return list.Count; } }

		public string StringValue { get { return type == Type.STRING || type == Type.NUMBER ? baseString : ToString(); } }

		public int IntValue { get { return JSONUtils.OwnToJSONInt(this); } }

		public JSONObject this[string key] { get { return GetField(key); } }

		/// <summary>
		/// Lets callers test an object as a bool: false for null and for a JSON null.
		/// </summary>
		public static implicit operator bool(JSONObject obj)
		{
			return (object)obj != null && obj.type != Type.NULL;
		}

		public bool HasField(string key)
		{
			return keys.Contains(key);
		}

		/// <summary>
		/// Returns null when the field is missing.
		/// </summary>
		public JSONObject GetField(string key)
		{
			int index = keys.IndexOf(key);
			return index < 0 ? null : list[index];
		}

		public bool TryGetField(string key, out JSONObject field)
		{
			field = GetField(key);
			return field != null;
		}

		public void SetField(string key, JSONObject field)
		{
			field.Key = key;
			// With duplicate keys only the first is found and replaced. A new key is appended and
			// turns the node into an OBJECT, whatever its type was before.
			int index = keys.IndexOf(key);
			if (index >= 0)
			{
				list[index] = field;
				return;
			}
			type = Type.OBJECT;
			keys.Add(key);
			list.Add(field);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Print(sb);
			return sb.ToString();
		}

		private void Print(StringBuilder sb)
		{
			switch (type)
			{
				case Type.STRING:
					PrintString(sb, baseString);
					break;
				case Type.NUMBER:
					// Numbers print their source text, so a parsed 1.50 comes back as 1.50, not
					// 1.5.
					sb.Append(baseString);
					break;
				case Type.BOOL:
					sb.Append(b ? "true" : "false");
					break;
				case Type.NULL:
					sb.Append("null");
					break;
				// Objects and arrays are printed from their children, not from baseString, so
				// changes made by SetField show up in the output.
				default:
					bool isObject = type == Type.OBJECT;
					sb.Append(isObject ? '{' : '[');
					for (int i = 0; i < list.Count; i++)
					{
						if (i > 0)
						{
							sb.Append(',');
						}
						if (isObject)
						{
							PrintString(sb, keys[i]);
							sb.Append(':');
						}
						list[i].Print(sb);
					}
					sb.Append(isObject ? '}' : ']');
					break;
			}
		}

		private static void PrintString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\')
				{
					sb.Append('\\').Append(c);
				}
				else if (c < ' ')
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
				else
				{
					sb.Append(c);
				}
			}
			sb.Append('"');
		}

		private static void SkipSpace(string text, ref int i)
		{
			while (i < text.Length && char.IsWhiteSpace(text[i]))
			{
				i++;
			}
		}

		private void Parse(string text, ref int i)
		{
			SkipSpace(text, ref i);
			int start = i;
			// Empty or all-space text throws here, and the constructor turns that into NULL.
			char c = text[i];
			if (c == '{' || c == '[')
			{
				type = c == '{' ? Type.OBJECT : Type.ARRAY;
				char end = c == '{' ? '}' : ']';
				i++;
				SkipSpace(text, ref i);
				while (text[i] != end)
				{
					JSONObject child = new JSONObject();
					if (type == Type.OBJECT)
					{
						SkipSpace(text, ref i);
						child.Key = ParseString(text, ref i);
						SkipSpace(text, ref i);
						if (text[i++] != ':')
						{
							throw new FormatException();
						}
						keys.Add(child.Key);
					}
					child.Parse(text, ref i);
					list.Add(child);
					SkipSpace(text, ref i);
					// Each child must be followed by a comma or by the closing character.
					if (text[i] == ',')
					{
						i++;
					}
					else if (text[i] != end)
					{
						throw new FormatException();
					}
				}
				i++;
				baseString = text.Substring(start, i - start);
			}
			else if (c == '"')
			{
				type = Type.STRING;
				baseString = ParseString(text, ref i);
			}
			else if (string.CompareOrdinal(text, i, "true", 0, 4) == 0 || string.CompareOrdinal(text, i, "false", 0, 5) == 0)
			{
				type = Type.BOOL;
				b = c == 't';
				i += b ? 4 : 5;
			}
			else if (string.CompareOrdinal(text, i, "null", 0, 4) == 0)
			{
				type = Type.NULL;
				i += 4;
			}
			else
			{
				// Takes the longest run of number characters and lets double.Parse judge it.
				// "12e3" gives n = 12000 with baseString "12e3". "1.2.3" throws, which makes the
				// whole document NULL.
				while (i < text.Length && "+-.eE0123456789".IndexOf(text[i]) >= 0)
				{
					i++;
				}
				type = Type.NUMBER;
				baseString = text.Substring(start, i - start);
				n = double.Parse(baseString, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
		}

		private static string ParseString(string text, ref int i)
		{
			if (text[i++] != '"')
			{
				throw new FormatException();
			}
			StringBuilder sb = new StringBuilder();
			while (text[i] != '"')
			{
				char c = text[i++];
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				c = text[i++];
				switch (c)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						// Reads exactly four hex digits; a surrogate pair arrives as two escapes,
						// each appended as one char.
						sb.Append((char)int.Parse(text.Substring(i, 4), NumberStyles.HexNumber));
						i += 4;
						break;
					// Any other escaped character stands for itself, so \" gives a quote and \/ a
					// slash.
					default: sb.Append(c); break;
				}
			}
			i++;
			return sb.ToString();
		}
	}
}
