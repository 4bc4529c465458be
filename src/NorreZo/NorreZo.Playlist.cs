/*
 * Builds the printed and copied form of a playlist: PlaylistFitMath divides a width between the
 * title and artist columns, PlaylistPrintLine holds one row, and PlaylistPrintText formats
 * lengths, the header lines, the tab-separated clipboard text and the closing total line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NorreZo
{
    public static class PlaylistFitMath
    {
        /// <summary>
        /// Needs are first raised to their minimums. If even the minimums don't fit, both get their
        /// minimums, which can exceed available. If both needs fit, artist gets its need and title
        /// the rest. Otherwise the split follows the needs' ratio within the minimums: available
        /// 100 with needs 120 and 80 gives artist 40 and title 60.
        /// </summary>
        public static void Split(int available, int needTitle, int needArtist, int minTitle, int minArtist, out int title, out int artist)
        {
            needTitle = Math.Max(minTitle, needTitle); needArtist = Math.Max(minArtist, needArtist);
            if (available <= minTitle + minArtist) { title = minTitle; artist = minArtist; return; }
            if (available >= needTitle + needArtist) { artist = needArtist; title = available - artist; return; }
            artist = (int)Math.Round(available * (double)needArtist / (needTitle + needArtist));
            artist = Math.Max(minArtist, Math.Min(available - minTitle, artist));
            title = available - artist;
        }
    }
    public sealed class PlaylistPrintLine
    {
        public int Number;
        public string Title = "", Artist = "";
        public double Seconds;
        public string Length { get { return PlaylistPrintText.LengthText(Seconds); } }
    }
    public static class PlaylistPrintText
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
        /// <summary>
        /// Half a second or less shows a dash; 3725 seconds gives "1:02:05" and 65.4 gives "1:05".
        /// </summary>
        public static string LengthText(double seconds)
        { if (seconds <= .5) return "—"; var t = TimeSpan.FromSeconds(Math.Round(seconds)); return t.TotalHours >= 1 ? ((int)t.TotalHours).ToString(C) + ":" + t.Minutes.ToString("00", C) + ":" + t.Seconds.ToString("00", C) : t.Minutes.ToString(C) + ":" + t.Seconds.ToString("00", C); }
        /// <summary>
        /// The total is always h:mm:ss, and negative row lengths count as 0, e.g. "1 song · total
        /// 0:03:30".
        /// </summary>
        public static string TotalLine(IList<PlaylistPrintLine> lines) { int n = lines == null ? 0 : lines.Count; var t = TimeSpan.FromSeconds(Math.Round(lines == null ? 0 : lines.Sum(x => Math.Max(0, x.Seconds)))); string total = ((int)t.TotalHours).ToString(C) + ":" + t.Minutes.ToString("00", C) + ":" + t.Seconds.ToString("00", C); return n.ToString("N0", C) + " song" + (n == 1 ? "" : "s") + " · total " + total; }
        /// <summary>
        /// The station line is left out when blank, and a blank playlist name becomes "Current
        /// playlist".
        /// </summary>
        public static List<string> HeaderLines(string station, string playlistName, DateTime when)
        { var result = new List<string>(); if (!string.IsNullOrWhiteSpace(station)) result.Add(station.Trim()); result.Add("Playlist: " + (string.IsNullOrWhiteSpace(playlistName) ? "Current playlist" : playlistName.Trim())); result.Add(when.ToString("dddd, MMMM d, yyyy h:mm tt", C)); return result; }
        /// <summary>
        /// Tabs and line breaks would split a clipboard row into extra columns or lines, so they
        /// become spaces.
        /// </summary>
        static string Clean(string s) { return (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim(); }
        public static string ClipboardText(IList<PlaylistPrintLine> lines, IEnumerable<string> header)
        { var b = new StringBuilder(); foreach (string h in header ?? Enumerable.Empty<string>()) b.AppendLine(h); b.AppendLine(); b.AppendLine("#\tTITLE\tARTIST\tLENGTH"); foreach (var line in lines ?? new List<PlaylistPrintLine>()) b.AppendLine(line.Number.ToString(C) + "\t" + Clean(line.Title) + "\t" + Clean(line.Artist) + "\t" + line.Length); b.AppendLine(); b.Append(TotalLine(lines ?? new List<PlaylistPrintLine>())); return b.ToString(); }
    }
}
