/*
 * Defines the serialized localization table and how it is read. LocalizationText holds an array of
 * key/text pairs and the language it was loaded for. TryParse fills it from JSON with Unity's
 * JsonUtility or from XML with XmlSerializer, turning any parse exception into a logged false
 * result. The indexer looks up a text by key. LocalizedTextKeyAttribute is an empty field marker
 * based on Unity's PropertyAttribute.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace OBTAVEL.Localization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class LocalizedTextKeyAttribute : PropertyAttribute
    {
    }

// ************************** //

    [Serializable]
    public class LocalTextData
    {
        /// <summary>
        /// In XML each pair is one element, with key and text as attributes rather than child
        /// elements.
        /// </summary>
        [XmlAttribute] public string key;
        [XmlAttribute] public string text;
    }

    /// <summary>
    /// Runtime class for localization setting. Xml serializable.
    /// </summary>
    [Serializable]
    public class LocalizationText
    {
        /// <summary>
        /// In XML each array element is named String.
        /// </summary>
        [XmlArrayItem("String")] public LocalTextData[] data;
        [XmlIgnore] public Languages.Language loaded_lang { get; internal set; }

        /// <summary>
        /// The single-root and several-root variants parse the same way here. The Obsolete format
        /// reads CSV: the "Keys" column gives keys and the lang_key column gives texts, both
        /// trimmed. If the first row lacks lang_key, or the content does not parse, it returns false
        /// with a null result.
        /// </summary>
        public static bool TryParse(string content, TextFormat format, out LocalizationText result, string lang_key = "")
        {
            try
            {
                return Parse(content, format, out result, lang_key);
            }
            catch (Exception ex)
            {
                ex.LogException("LocalizationText: could not parse " + format + "\n");
                result = null;
                return false;
            }
        }

        private static bool Parse(string content, TextFormat format, out LocalizationText result, string lang_key)
        {
            switch (format)
            {
                case TextFormat.JsonSingleRoot:
                case TextFormat.JsonSeveralRoot:
                    // The JSON branch reports success whenever FromJson does not throw, whatever
                    // data ends up holding.
                    result = JsonUtility.FromJson<LocalizationText>(content);
                    return true;

                case TextFormat.XmlSingleRoot:
                case TextFormat.XmlSeveralRoot:
                    var serializer = new XmlSerializer(typeof(LocalizationText));
                    using (var reader = new StringReader(content))
                    using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                    {
                        result = serializer.Deserialize(xmlReader) as LocalizationText;
                    }
                    return true;

                case TextFormat.Obsolete:
                    var data = CSVReader.Read(content);
                    var localizationData = new LocalTextData[data.Count];
                    // Only the first row is checked for the language column. A later row missing
                    // it, or missing "Keys", throws on lookup, and TryParse turns that into false.
                    if (data.Count > 0 && data[0].ContainsKey(lang_key))
                    {
                        for (int i = 0; i < data.Count; i++)
                        {
                            var textData = new LocalTextData
                            {
                                key = Convert.ToString(data[i]["Keys"], CultureInfo.InvariantCulture).Trim(),
                                text = Convert.ToString(data[i][lang_key], CultureInfo.InvariantCulture).Trim()
                            };
                            localizationData[i] = textData;
                        }

                        result = new LocalizationText { data = localizationData };
                        return true;
                    }
                    // Leaving the switch falls through to the shared failure return with a null
                    // result.
                    break;
            }
            result = null;
            return false;
        }

        #region Indexers

        /// <summary>
        /// Linear scan in which the first matching key wins. When nothing matches, a non-empty
        /// defVal is returned silently; otherwise an error is logged and "####" is returned.
        /// </summary>
        public string this[string key, string defVal = ""]
        {
            get
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i].key == key)
                    {
                        return data[i].text;
                    }
                }

                if (string.IsNullOrEmpty(defVal))
                {
                    Debug.LogError("LocalizationManager: Text with key '" + key + "'  does not exist .");
                    return "####";
                }
                return defVal;
            }
        }

        #endregion
    }
}
