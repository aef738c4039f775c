using OBTAVEL.Localization;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Voice clips and texts of the loaded language. The first use loads the non-language clips and
    /// then the detected language.
    /// </summary>
    public static class LocalizationManager
    {
        private static LocalizationStorage storage;
        private static LocalizationText texts = new LocalizationText { data = new LocalTextData[0] };

        private static void LoadOnFirstUse()
        {
            if (storage == null)
            {
                storage = new LocalizationResources();
                storage.InitLanguage();
            }
        }

        /// <summary>
        /// The clip of the loaded language, else the non-language clip, else null.
        /// </summary>
        public static AudioClip GetSound(string name)
        {
            LoadOnFirstUse();
            AudioClip clip;
            if (storage.TryGetSoundLang(name, out clip) || storage.TryGetSoundNonLang(name, out clip))
                return clip;
            return null;
        }

        public static Languages.Language GetLanguage()
        {
            LoadOnFirstUse();
            return storage.GetLoadedLang();
        }

        /// <summary>
        /// Loads the language's clips and texts and saves it; a language the project does not
        /// have keeps the current one.
        /// </summary>
        public static void SetLanguage(Languages.Language lang)
        {
            LoadOnFirstUse();
            storage.InitLanguage(lang);
        }

        /// <summary>
        /// The text of the loaded language by key; a missing key gives defVal, or "####" and an
        /// error when defVal is empty.
        /// </summary>
        public static string GetText(string key, string defVal = "")
        {
            LoadOnFirstUse();
            return texts[key, defVal];
        }

        internal static void InitLanguageText(Languages.Language lang)
        {
            var path = OBTAVELSettings.settings.localization_texts;
            new LoadableLangText(path, path.format, OnTextLoaded, lang).Load();
        }

        private static void OnTextLoaded(LocalizationText result, bool successfully, Languages.Language lang)
        {
            if (successfully)
            {
                result.loaded_lang = lang;
                texts = result;
            }
        }

        public static string FileExtension(TextFormat format)
        {
            return format == TextFormat.JsonSingleRoot || format == TextFormat.JsonSeveralRoot ? ".json" : ".xml";
        }
    }
}
