/*
 * Keeps localization audio clips from Unity Resources. Clips under Sounds/NonLanguage are loaded
 * once at construction, and clips under Sounds/MultiLanguage/<language> are reloaded each time a
 * language is initialised. SetReadyLanguage then marks that language loaded, which also loads its
 * text and saves it as the chosen setting.
 */
using UnityEngine;

namespace OBTAVEL.Localization
{
    public class LocalizationResources : LocalizationStorage
    {
        public LocalizationResources()
        {
            var nonLangClips = Resources.LoadAll<AudioClip>("Sounds/NonLanguage/");
            for (int i = 0; i < nonLangClips.Length; i++)
            {
                AddSound(nonLangClips[i], nonlanguage_sounds);
            }
        }

        public override void InitLanguage()
        { 
            var curLang = Languages.DetectLanguage(true);
            InitLanguageSounds(curLang);
        }

        public override void InitLanguage(Languages.Language required_lang)
        {
            // Asking for the language already loaded does nothing, so repeated calls neither
            // reload clips nor raise OnLanguageLoaded again.
            if (loaded_lang == required_lang) return;
            if (!Languages.IsAvailable(required_lang))
            {
                Debug.LogError("LocalizationManager: Language are not available for project " + required_lang);
                return;
            }
            
            InitLanguageSounds(required_lang);
        }

        void InitLanguageSounds(Languages.Language required_lang)
        {
            // The previous language's clips are cleared first, so names from two languages never
            // mix.
            language_sounds.Clear();
            var langClips = Resources.LoadAll<AudioClip>("Sounds/MultiLanguage/" + required_lang + "/");

            if (Debug.isDebugBuild)
            {
                Debug.Log("LocalizationManager: Initialization localization resources for " + required_lang);
            }

            for (int i = 0; i < langClips.Length;i++)
            {
                AddSound(langClips[i], language_sounds);
            }
            SetReadyLanguage(required_lang);
        }
    }
}
