using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NorreZo
{
    /// <summary>
    /// "Last played" for the Library. The diagnostic log records every playback start
    /// ("PLAYBACK START: ...; file=...; duration=..."). This class parses those lines and keeps a
    /// plain-text map file->youngest start, so the time survives log pruning.
    /// </summary>
    public static class LastPlayedLog
    {
        /// <summary>
        /// Parse one diagnostic-log CSV into (file, start time) pairs. Rows without a
        /// "PLAYBACK START: " message or without a file= token are skipped.
        /// </summary>
        public static List<KeyValuePair<string, DateTime>> ReadPlays(string csvText)
        {
            var plays = new List<KeyValuePair<string, DateTime>>();
            foreach (var row in DiagnosticLogFile.ReadRows(csvText))
            {
                // Date and time must be the first two fields and the message a later one. Any
                // field holding the marker counts as the message.
                if (row.Count < 3) continue;
                string message = null;
                foreach (string field in row)
                    if (field != null && field.IndexOf("PLAYBACK START: ", StringComparison.Ordinal) >= 0)
                    { message = field; break; }
                if (message == null) continue;
                var m = FileField.Match(message);
                if (!m.Success) continue;
                // Only "HH:mm:ss" is kept, so "14:03:07.250" parses as 14:03:07 and the fraction
                // is lost.
                string time = row[1].Length >= 8 ? row[1].Substring(0, 8) : row[1];
                DateTime when;
                // The date and time fields must match exactly; a row in any other format is
                // skipped rather than guessed at.
                if (!DateTime.TryParseExact(row[0] + " " + time, "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out when))
                    continue;
                plays.Add(new KeyValuePair<string, DateTime>(m.Groups["file"].Value.Trim(), when));
            }
            return plays;
        }

        /// <summary>Youngest start wins.</summary>
        public static void Merge(Dictionary<string, DateTime> map, string file, DateTime when)
        {
            // Blank names are never stored, so a "file=" with only spaces after it adds nothing.
            if (string.IsNullOrWhiteSpace(file)) return;
            DateTime existing;
            // Equal times keep the existing entry, so merging the same play twice leaves the map
            // unchanged.
            if (!map.TryGetValue(file, out existing) || when > existing)
                map[file] = when;
        }

        /// <summary>"yyyy-MM-dd HH:mm:ss" + TAB + path, sorted by path.</summary>
        public static string Serialize(Dictionary<string, DateTime> map)
        {
            var sb = new StringBuilder();
            foreach (var pair in map.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
                sb.Append(pair.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))
                  .Append('\t').Append(pair.Key).Append("\r\n");
            return sb.ToString();
        }

        public static Dictionary<string, DateTime> Parse(string text)
        {
            // Paths match without regard to case. Two lines for the same path keep the later time
            // through Merge.
            var map = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in (text ?? "").Split('\n'))
            {
                int tab = line.IndexOf('\t');
                // A line with no tab, or with the tab first, has no time and is skipped.
                if (tab <= 0) continue;
                DateTime when;
                if (DateTime.TryParseExact(line.Substring(0, tab), "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out when))
                    Merge(map, line.Substring(tab + 1).TrimEnd('\r'), when);
            }
            return map;
        }

        /// <summary>Display text for the Library cell, "" if never played.</summary>
        public static string DisplayText(DateTime when)
        {
            // MinValue is the "never played" marker, so a real time of that value would also show
            // blank.
            return when == DateTime.MinValue ? ""
                : when.ToString("MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        }

        private static readonly Regex FileField = new Regex(
            @"PLAYBACK START: .*?; file=(?<file>.+?); duration=", RegexOptions.Compiled);
    }
}
