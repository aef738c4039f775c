using System;
using UnityEngine;

namespace OBTAVEL.Localization
{
    public static class Languages
    {
        /// <summary>
        /// Names are folder names (Sounds/MultiLanguage/English/) and CSV column keys.
        /// </summary>
        public enum Language
        {
            None,
            English,
            Russian,
            German,
            French,
            Spanish
        }

        private const string prefs_key = "Language";

        /// <summary>
        /// With use_saved, the saved language when the project has it; else the device's language
        /// when the project has it; else the project's first language.
        /// </summary>
        public static Language DetectLanguage(bool use_saved)
        {
            if (use_saved)
            {
                var saved = PlayerPrefs.GetString(prefs_key).ToEnum(Language.None);
                if (IsAvailable(saved))
                    return saved;
            }

            var device = Application.systemLanguage.ToString().ToEnum(Language.None);
            return IsAvailable(device) ? device : OBTAVELSettings.settings.languages[0];
        }

        public static bool IsAvailable(Language lang)
        {
            return Array.IndexOf(OBTAVELSettings.settings.languages, lang) >= 0;
        }

        public static void SaveSetting(Language lang)
        {
            PlayerPrefs.SetString(prefs_key, lang.ToString());
            NextFrameCall.SavePrefs();
        }
    }
}
