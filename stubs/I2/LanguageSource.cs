// Stand-in for I2 Localization's LanguageSource: its languages and terms ("Category/Key" to one text per language), read and written as CSV (Key, then one column per language).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode { Merge }

	public class LanguageSource : MonoBehaviour
	{
		internal readonly List<string> languages = new List<string>();
		internal readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

		public List<string> GetCategories()
		{
			return terms.Keys.Select(t => t.Contains('/') ? t.Substring(0, t.LastIndexOf('/')) : string.Empty).Distinct().ToList();
		}

		public string Export_CSV(string category, char separator)
		{
			StringBuilder csv = new StringBuilder();
			csv.Append(Row(new[] { "Key" }.Concat(languages), separator));
			foreach (var term in terms.Where(t => t.Key.StartsWith(category + "/")))
				csv.Append(Row(new[] { term.Key.Substring(category.Length + 1) }.Concat(term.Value), separator));
			return csv.ToString();
		}

		/// <summary>Merges the rows into the category's terms, adding languages it lacks; returns an error text, empty when none.</summary>
		public string Import_CSV(string category, string csv, eSpreadsheetUpdateMode updateMode, char separator)
		{
			List<List<string>> rows = Parse(csv, separator);
			if (rows.Count == 0 || rows[0].Count == 0 || rows[0][0] != "Key") return "Bad CSV header";
			List<string> header = rows[0];
			foreach (string language in header.Skip(1))
				if (!languages.Contains(language)) languages.Add(language);
			foreach (List<string> row in rows.Skip(1))
			{
				string term = category + "/" + row[0];
				terms.TryGetValue(term, out string[] old);
				string[] texts = new string[languages.Count];
				old?.CopyTo(texts, 0);
				for (int i = 1; i < row.Count && i < header.Count; i++) texts[languages.IndexOf(header[i])] = row[i];
				terms[term] = texts;
			}
			return string.Empty;
		}

		static string Row(IEnumerable<string> fields, char separator)
		{
			return string.Join(separator.ToString(), fields.Select(f => "\"" + (f ?? string.Empty).Replace("\"", "\"\"") + "\"")) + "\n";
		}

		static List<List<string>> Parse(string csv, char separator)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < csv.Length; i++)
			{
				char c = csv[i];
				if (quoted)
				{
					if (c != '"') field.Append(c);
					else if (i + 1 < csv.Length && csv[i + 1] == '"') field.Append(csv[++i]);
					else quoted = false;
				}
				else if (c == '"') quoted = true;
				else if (c == separator) { row.Add(field.ToString()); field.Clear(); }
				else if (c == '\n')
				{
					row.Add(field.ToString());
					field.Clear();
					rows.Add(row);
					row = new List<string>();
				}
				else if (c != '\r') field.Append(c);
			}
			if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
			return rows;
		}
	}
}
