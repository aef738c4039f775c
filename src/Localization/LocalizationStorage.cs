/*
 * Base for localization storage. It holds two name-to-clip maps, one for language-specific sounds
 * and one for sounds shared by all languages, plus the language currently loaded. Subclasses fill
 * the maps and then call SetReadyLanguage, which records the language, loads its text, saves the
 * setting and raises OnLanguageLoaded.
 */
using System;
using System.Collections.Generic;
using OBTAVEL.Utility;
using UnityEngine;

namespace OBTAVEL.Localization
{
    public abstract class LocalizationStorage
    {
        internal static event Action<Languages.Language> OnLanguageLoaded;

        protected internal Dictionary<string, AudioClip> language_sounds = new Dictionary<string, AudioClip>();
        protected internal Dictionary<string, AudioClip> nonlanguage_sounds = new Dictionary<string, AudioClip>();

        protected Languages.Language loaded_lang;

        /// <summary>
        /// While no language is loaded (None), this returns the detected language instead of None.
        /// </summary>
        public virtual Languages.Language GetLoadedLang()
        {
            return loaded_lang == Languages.Language.None ? Languages.DetectLanguage(false) : loaded_lang;
        }

        public virtual bool IsLanguageReady()
        {
            return loaded_lang != Languages.Language.None;
        }

        protected void SetReadyLanguage(Languages.Language lang)
        {
            loaded_lang = lang;
            LocalizationManager.InitLanguageText(lang);
            Languages.SaveSetting(lang);
            if (OnLanguageLoaded != null)
                OnLanguageLoaded(lang);
        }

        /// <summary>
        /// Keys are lower-cased clip names. A second clip with the same name is not added, and the
        /// clash is logged instead.
        /// </summary>
        protected internal void AddSound(AudioClip clip, Dictionary<string, AudioClip> list)
        {
            try
            {
                list.Add(clip.name.ToLower(), clip);
            }
            catch (ArgumentException ex)
            {
                ex.LogException("LocalizationManager: Can't add sound [" + clip.name + "]");
            }
        }

        public abstract void InitLanguage();
        public abstract void InitLanguage(Languages.Language required_lang);

        /// <summary>
        /// Both lookups lower-case the name, so they match keys stored by AddSound regardless of
        /// case.
        /// </summary>
        public virtual bool TryGetSoundLang(string name, out AudioClip result)
        {
            name = name.ToLower();
            return language_sounds.TryGetValue(name, out result);
        }

        public virtual bool TryGetSoundNonLang(string name, out AudioClip result)
        {
            name = name.ToLower();
            return nonlanguage_sounds.TryGetValue(name, out result);
        }
    }
}
