/*
 * Looks up translated text through I2 Localization. Each lookup adds a category path in front of
 * the key and falls back to the given text when no translation comes back.
 */
using I2.Loc;
using UnityEngine;

namespace LanviMex.Utils {
    public static class LocalizationUtil {

        public static string getLocalizedString(string key, string fallback = "") {
            string localized = ScriptLocalization.Get(key);

            if(string.IsNullOrEmpty(localized)) {
                localized = fallback;
            }

            return localized;
        }

        /// <summary>
        /// The source text is also used as the key unless a key is given: "May".LocalizeUI() looks
        /// up "UI Text/May" and returns "May" if that entry is missing.
        /// </summary>
        public static string LocalizeUI(this string str, string key = null) {
            if(key == null) {
                key = str;
            }

            return getLocalizedString("UI Text/" + key, str);
        }

        public static string LocalizeMessage(this string str, string key = null) {
            if(key == null) {
                key = str;
            }

            return getLocalizedString("Messages/" + key, str);
        }

        public static string LocalizeString(this string str, string key = null) {
            if(key == null) {
                key = str;
            }

            return getLocalizedString("Strings/" + key, str);
        }
    }
}
