using System;
using System.Collections.Generic;
using System.Text;

namespace NorreZo
{
    /// <summary>Reads the event log's CSV text into time and details pairs.</summary>
    public static class DiagnosticLogFile
    {
        /// <summary>Parses every data row after the header row. timeColumn and
        /// detailsColumn are the zero-based positions of the Time and Details
        /// fields; rows too short to hold both are skipped. The time is cut to
        /// its first eight characters.</summary>
        public static List<KeyValuePair<string, string>> ReadEntries(string csvText, int timeColumn = 1, int detailsColumn = 25)
        {
            var list = new List<KeyValuePair<string, string>>();
            bool first = true;
            foreach (var fields in ReadRows(csvText))
            {
                // The header row is skipped, and a row must hold both columns to be used.
                if (!first && fields.Count > Math.Max(timeColumn, detailsColumn))
                {
                    string t = fields[timeColumn];
                    if (t.Length >= 8) t = t.Substring(0, 8);
                    list.Add(new KeyValuePair<string, string>(t, fields[detailsColumn]));
                }
                first = false;
            }
            return list;
        }

        /// <summary>Parses CSV text (quoted fields, "" escapes, "\n" or "\r\n"
        /// line endings) into rows of fields. A trailing newline adds no empty row.</summary>
        public static List<List<string>> ReadRows(string csvText)
        {
            var rows = new List<List<string>>();
            if (string.IsNullOrEmpty(csvText)) return rows;
            var row = new List<string>();
            var field = new StringBuilder();
            // The final field is added before the row is closed, so an empty line still gives one
            // empty field.
            void endRow() { row.Add(field.ToString()); field.Clear(); rows.Add(row); row = new List<string>(); }
            bool quoted = false;
            for (int i = 0; i < csvText.Length; i++)
            {
                char c = csvText[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < csvText.Length && csvText[i + 1] == '"') { field.Append('"'); i++; }
                        else quoted = false;
                    }
                    else field.Append(c);
                }
                else
                {
                    if (c == '"') quoted = true;
                    else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                    else if (c == '\r') { } // a "\r\n" ending arrives here, ahead of "\n"
                    else if (c == '\n') endRow();
                    else field.Append(c);
                }
            }
            // Text without a trailing newline still gets its last row, and a trailing newline does
            // not add an empty row.
            if (field.Length > 0 || row.Count > 0) endRow();
            return rows;
        }
    }
}
