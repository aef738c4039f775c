namespace OBTAVEL.Localization
{
    /// <summary>
    /// Formats of language texts. Obsolete is CSV, read only by LocalizationText.TryParse.
    /// </summary>
    public enum TextFormat
    {
        Automatic,
        Obsolete,
        JsonSingleRoot,
        JsonSeveralRoot,
        XmlSingleRoot,
        XmlSeveralRoot
    }
}
