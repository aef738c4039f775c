/*
 * Parses CSV text into one dictionary per data row, keyed by the cells of the first line. Lines
 * are split on any line-break style. Cells are split on commas outside double quotes, so a quoted
 * cell may hold commas but not line breaks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OBTAVEL.Localization
{
    public static class CSVReader
    {
        public static List<Dictionary<string, object>> Read(string data)
        {
            char[] quoteListChar = { '"' };
            var list = new List<Dictionary<string, object>>();
            var lines = Regex.Split(data, @"\r\n|\n\r|\n|\r");
            // Text with only a header line, or with no line break at all, gives an empty list.
            if(lines.Length <= 1)
                return list;

            var header = Regex.Split(lines[0], ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
            for (var i = 1; i < lines.Length; i++)
            {
                var values = Regex.Split(lines[i], ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                // Rows whose first cell is empty, blank lines included, are skipped entirely.
                if(values.Length == 0 ||values[0] == "") continue;

                var entry = new Dictionary<string, object>();
                // Cells beyond the header's length are dropped, and missing trailing cells leave
                // no key, so a row may have fewer entries than the header.
                for (var j = 0; j < header.Length && j < values.Length; j++ )
                {
                    // Every backslash in the cell is deleted, not only the surrounding quotes.
                    var rawValue = values[j];
                    //remove trim and quoutes from the string
                    rawValue = rawValue.TrimStart(quoteListChar).TrimEnd(quoteListChar).Replace("\\", "");
                    // Values become int when possible, else float, else stay string. For example,
                    // "3" becomes 3 and "2.5" becomes 2.5f. The decimal separator is always a dot,
                    // whatever the culture.
                    object res = rawValue;

                    int n;
                    if (int.TryParse(rawValue, out n))
                    {
                        res = n;
                    }
                    else
                    {
                        float f;
                        if (float.TryParse(rawValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f))
                            res = f;
                    }

                    // Header cells are used as keys as they are, untrimmed and with any quotes
                    // kept.
                    entry[header[j]] = res;
                }
                list.Add(entry);
            }
            return list;
        }
    }
}
