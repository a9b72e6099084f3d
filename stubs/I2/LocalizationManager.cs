// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization: terms are looked up in the loaded sources (none are loaded unless something adds one).
using System.Collections.Generic;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public static readonly List<LanguageSource> Sources = new List<LanguageSource>();

		static string currentLanguage;

		/// <summary>Until one is chosen, the system's language when a source has it.</summary>
		public static string CurrentLanguage
		{
			get { return currentLanguage ?? (HasLanguage(UnityEngine.Application.systemLanguage.ToString()) ? UnityEngine.Application.systemLanguage.ToString() : null); }
			set { currentLanguage = value; }
		}

		public static bool HasLanguage(string language, bool allowDiscardingRegion = true, bool initialize = true)
		{
			return Sources.Exists(s => s.languages.Contains(language));
		}

		internal static string GetTranslation(string term)
		{
			foreach (LanguageSource source in Sources)
			{
				int index = source.languages.IndexOf(CurrentLanguage);
				if (index >= 0 && source.terms.TryGetValue(term, out string[] translations) && index < translations.Length)
					return translations[index];
			}
			return null;
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string term) { return LocalizationManager.GetTranslation(term); }
	}
}
