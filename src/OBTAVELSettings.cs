using OBTAVEL.Audio;
using OBTAVEL.IAP;
using OBTAVEL.Localization;
using OBTAVEL.Resource;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The project's settings: one shared instance with plain defaults, set by the game in code
    /// before the first use of the classes that read them.
    /// </summary>
    public class OBTAVELSettings
    {
        public static OBTAVELSettings settings = new OBTAVELSettings();

        public ProductProperties[] products_SKU = new ProductProperties[0];
        public bool billing_manager_debug;

        public bool audio_controller_debug;
        /// <summary>
        /// The built-in groups in index order: FX, VOICE (solo) and MUSIC (music-like, solo).
        /// </summary>
        public AudioGroupSettings[] audio_groups =
        {
            new AudioGroupSettings(false, false, 1f),
            new AudioGroupSettings(false, true, 1f),
            new AudioGroupSettings(true, true, 1f)
        };
        public Languages.Language audio_standard_lang = Languages.Language.English;

        /// <summary>
        /// The project's languages; the first is used when the device's language is not among them.
        /// </summary>
        public Languages.Language[] languages = { Languages.Language.English };
        /// <summary>
        /// Texts of each language: a Resources folder or a URL, the language's name and the
        /// format's extension, e.g. "Localization/English.xml".
        /// </summary>
        public PathInfo localization_texts = new PathInfo("Localization/", TextFormat.XmlSingleRoot);

        public KeyCode resized_capture_hotkey = KeyCode.F12;
        public bool locking_capture_aspects;
    }
}
