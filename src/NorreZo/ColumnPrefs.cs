using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NorreZo
{
    /// <summary>
    /// Remember library-column widths across restarts.
    /// Stored as "Column=Width" tokens so the columns can be reordered or added freely.
    /// </summary>
    public static class ColumnPrefs
    {
        /// <summary>
        /// Tokens without an '=' after the first character, with a width that does not parse, or
        /// with a width of zero or less are dropped. A later token for the same column, in any
        /// letter case, overwrites an earlier one.
        /// </summary>
        public static Dictionary<string, int> ReadWidths(IEnumerable<string> saved)
        {
            var widths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var token in saved ?? Enumerable.Empty<string>())
            {
                // LastIndexOf lets a column name itself contain '='; only the text after the final
                // '=' is the width.
                int sep = (token ?? "").LastIndexOf('=');
                int width;
                if (sep > 0 && int.TryParse(token.Substring(sep + 1),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out width) && width > 0)
                    widths[token.Substring(0, sep)] = width;
            }
            return widths;
        }

        public static List<string> WriteWidths(Dictionary<string, int> widths)
        {
            // Sorted by key so the saved list comes out in the same order whatever order the
            // dictionary holds.
            return widths.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .Select(x => x.Key + "=" + x.Value.ToString(CultureInfo.InvariantCulture))
                .ToList();
        }

        /// <summary>
        /// The "double-click to fit" width for a column: the widest text it has, plus
        /// <paramref name="padding"/> px, kept inside [min, max].
        /// </summary>
        public static int FitWidth(IEnumerable<int> textWidths, int padding, int min, int max)
        {
            int widest = 0;
            foreach (int w in textWidths ?? Enumerable.Empty<int>())
                widest = Math.Max(widest, w);
            // Max is applied last, so when min > max the result is min. With widths 40 and 95,
            // padding 12, range [30, 100], the width is 100.
            return Math.Max(min, Math.Min(max, widest + padding));
        }
    }
}
