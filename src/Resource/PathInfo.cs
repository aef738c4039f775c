using System;
using OBTAVEL.Localization;

namespace OBTAVEL.Resource
{
    /// <summary>
    /// Where the files of each language are: a Resources path, or an http(s) URL, before the
    /// language's name; and their format.
    /// </summary>
    [Serializable]
    public class PathInfo
    {
        public string path;
        public TextFormat format;

        public PathInfo(string path, TextFormat format)
        {
            this.path = path;
            this.format = format;
        }

        /// <summary>
        /// For "Localization/" and English: "Localization/English", and with the extension
        /// "Localization/English.xml".
        /// </summary>
        public string BuildResource(Languages.Language lang, bool with_language, bool with_extension)
        {
            return path + (with_language ? lang.ToString() : "") + (with_extension ? LocalizationManager.FileExtension(format) : "");
        }
    }
}
