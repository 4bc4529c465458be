/*
 * Groups numbered MP3 segment files into shows, reads each segment's cue or CSV track list, and
 * joins the segments and their track lists into one recording with a matching cue sheet and CSV.
 * FindShows yields each show's segments in play order. JoinMp3 writes the joined audio and returns
 * each segment's length in milliseconds. Merge adds those lengths to shift every segment's entries
 * onto the joined timeline, so it needs the cue lists and the lengths in the same segment order.
 * CueText and CsvText then render the merged list, and ParseCsv reads back the column order
 * CsvText writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NorreZo
{
    /// <summary>
    /// Number is the leading number from the file name and ShowKey the trimmed rest of it; CuePath
    /// is a sibling .cue or .csv found among the same input paths, or empty.
    /// </summary>
    public class SegmentFile { public int Number; public string Path = ""; public string ShowKey = ""; public string CuePath = ""; }
    public static class SegmentJoin
    {
        /// <summary>
        /// Matches names such as "3 Morning show.mp3": one to four digits, one space, then the show
        /// name as group 2.
        /// </summary>
        static readonly Regex NumberedMp3 = new Regex(@"^(\d{1,4}) (.+)\.mp3$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public static List<List<SegmentFile>> FindShows(IEnumerable<string> filePaths)
        {
            var all = new List<SegmentFile>();
            // The set drops case-insensitive duplicates and doubles as the lookup for companion
            // files, so a cue or CSV file is found only if its path was passed in as well.
            var set = new HashSet<string>((filePaths ?? Enumerable.Empty<string>()).Select(p => p ?? ""), StringComparer.OrdinalIgnoreCase);
            foreach (var path in set)
            {
                var m = NumberedMp3.Match(Path.GetFileName(path)); if (!m.Success) continue;
                // A segment numbered 0 is dropped because numbering starts at 1; four digits
                // always fit an int, so Parse cannot overflow.
                int n = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture); if (n < 1) continue;
                string folder = Path.GetDirectoryName(path) ?? ""; string b = Path.GetFileNameWithoutExtension(path);
                // Companion names keep the whole base name including its number, e.g. "3 Show.mp3"
                // looks for "3 Show.cue", then "3 Show.csv".
                string cue = Path.Combine(folder, b + ".cue"), csv = Path.Combine(folder, b + ".csv");
                all.Add(new SegmentFile { Number = n, Path = path, ShowKey = m.Groups[2].Value.Trim(), CuePath = set.Contains(cue) ? cue : set.Contains(csv) ? csv : "" });
            }
            // Segments sort by number, with the path breaking ties such as "1 Show.mp3" and "01
            // Show.mp3"; shows sort newest first by the latest write time of any segment, then by
            // name.
            return all.GroupBy(s => s.ShowKey, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderBy(s => s.Number).ThenBy(s => s.Path, StringComparer.OrdinalIgnoreCase).ToList())
                    .OrderByDescending(g => g.Max(s => SafeTime(s.Path))).ThenBy(g => g[0].ShowKey, StringComparer.OrdinalIgnoreCase).ToList();
        }
        /// <summary>
        /// A missing or unreadable file counts as the earliest possible time, so its show sorts
        /// late instead of throwing.
        /// </summary>
        static DateTime SafeTime(string p) { try { return File.Exists(p) ? File.GetLastWriteTime(p) : DateTime.MinValue; } catch { return DateTime.MinValue; } }
        public static List<CueEntry> ReadCue(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return new List<CueEntry>();
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            return string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase) ? ParseCsv(lines) : ParseCue(lines);
        }
        /// <summary>
        /// Lines before the first TRACK are ignored because cur is still null, so sheet-level
        /// PERFORMER and TITLE never reach an entry. Only INDEX 01 sets the offset, counting frames
        /// at 75 per second: "INDEX 01 02:03:30" gives (2*60+3)*1000 + 30*1000/75 = 123400 ms. An
        /// index that does not split into three numbers leaves the offset unchanged.
        /// </summary>
        public static List<CueEntry> ParseCue(IEnumerable<string> lines)
        { var list = new List<CueEntry>(); CueEntry cur = null; foreach (var raw in lines ?? Enumerable.Empty<string>()) { string s = (raw ?? "").Trim();
                if (s.StartsWith("TRACK ", StringComparison.OrdinalIgnoreCase)) { cur = new CueEntry { Artist = "", Title = "" }; list.Add(cur); }
                else if (cur != null && s.StartsWith("PERFORMER ", StringComparison.OrdinalIgnoreCase)) cur.Artist = Unquote(s.Substring(10));
                else if (cur != null && s.StartsWith("TITLE ", StringComparison.OrdinalIgnoreCase)) cur.Title = Unquote(s.Substring(6));
                else if (cur != null && s.StartsWith("INDEX 01 ", StringComparison.OrdinalIgnoreCase)) { var p = s.Substring(9).Trim().Split(':'); long mm, ss, ff; if (p.Length == 3 && long.TryParse(p[0], out mm) && long.TryParse(p[1], out ss) && long.TryParse(p[2], out ff)) cur.OffsetMilliseconds = ((mm * 60 + ss) * 1000) + ff * 1000 / 75; }
            } return list; }
        /// <summary>
        /// Skips the header row and keeps rows with at least four fields whose first field parses
        /// as a clock; field 2 is the title and field 3 the artist.
        /// </summary>
        public static List<CueEntry> ParseCsv(IEnumerable<string> lines)
        { var list = new List<CueEntry>(); foreach (var raw in (lines ?? Enumerable.Empty<string>()).Skip(1)) { var f = CsvFields(raw ?? ""); long ms; if (f.Count >= 4 && TryParseClock(f[0], out ms)) list.Add(new CueEntry { OffsetMilliseconds = ms, Title = f[2], Artist = f[3] }); } return list; }
        /// <summary>
        /// Needs exactly three colon-separated parts, and only the seconds may carry a fraction:
        /// "01:02:03.5" gives (3600+120)*1000 + 3500 = 3723500 ms.
        /// </summary>
        public static bool TryParseClock(string s, out long ms)
        { ms = 0; var p = (s ?? "").Trim().Split(':'); if (p.Length != 3) return false; long h, m; if (!long.TryParse(p[0], out h) || !long.TryParse(p[1], out m)) return false;
          double sec; if (!double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out sec)) return false;
          ms = (h * 3600 + m * 60) * 1000 + (long)Math.Round(sec * 1000); return true; }
        /// <summary>
        /// Splits one line on commas outside quotes and turns a doubled quote inside quotes into
        /// one quote.
        /// </summary>
        static List<string> CsvFields(string line)
        { var list = new List<string>(); var cur = new StringBuilder(); bool q = false; for (int i = 0; i < line.Length; i++) { char c = line[i]; if (q) { if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cur.Append('"'); i++; } else if (c == '"') q = false; else cur.Append(c); } else if (c == '"') q = true; else if (c == ',') { list.Add(cur.ToString()); cur.Clear(); } else cur.Append(c); } list.Add(cur.ToString()); return list; }
        static string Unquote(string s) { s = (s ?? "").Trim(); return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2).Replace("\"\"", "\"") : s; }
        /// <summary>
        /// Each segment's entries are shifted by the summed lengths of the segments before it: with
        /// lengths 600000 and 540000, a cue at 1000 ms in the second segment lands at 601000. A
        /// missing length adds nothing, negative offsets and lengths count as 0, and a null cue
        /// list counts as empty.
        /// </summary>
        public static List<CueEntry> Merge(IList<List<CueEntry>> segmentCues, IList<long> segmentLengthsMs)
        { var merged = new List<CueEntry>(); long offset = 0; for (int i = 0; i < segmentCues.Count; i++) { foreach (var cue in segmentCues[i] ?? new List<CueEntry>()) { long at = offset + Math.Max(0, cue.OffsetMilliseconds); merged.Add(new CueEntry { OffsetMilliseconds = at, StartTime = ClockText(at), Artist = cue.Artist ?? "", Title = cue.Title ?? "" }); } offset += i < segmentLengthsMs.Count ? Math.Max(0, segmentLengthsMs[i]) : 0; } return merged; }
        /// <summary>
        /// 3723500 ms gives "01:02:03.500"; hours are not wrapped, so 100 hours or more print with
        /// more digits.
        /// </summary>
        public static string ClockText(long milliseconds)
        {
            if (milliseconds < 0) milliseconds = 0; return (milliseconds / 3600000).ToString("00") + ":" + ((milliseconds / 60000) % 60).ToString("00") + ":" + ((milliseconds / 1000) % 60).ToString("00") + "." + (milliseconds % 1000).ToString("000");
        }
        static string Quote(string value) { return "\"" + (value ?? "").Replace("\"", "\"\"") + "\""; }
        /// <summary>
        /// The FILE type is MP3 for .mp3 names and WAVE otherwise.
        /// </summary>
        public static string CueText(string title, string audioFileName, IList<CueEntry> entries)
        { var sb = new StringBuilder(); sb.AppendLine("PERFORMER \"Various Artists\""); sb.AppendLine("TITLE " + Quote(title)); sb.AppendLine("FILE " + Quote(audioFileName) + " " + (string.Equals(Path.GetExtension(audioFileName), ".mp3", StringComparison.OrdinalIgnoreCase) ? "MP3" : "WAVE")); long previous = -1;
            // Milliseconds become frames by truncation, and each index is pushed at least one
            // frame past the previous one so track starts strictly increase: 123400 ms is frame
            // 9255, written 02:03:30, and two entries at 0 ms become 00:00:00 and 00:00:01.
            for (int i = 0; i < entries.Count; i++) { long f = entries[i].OffsetMilliseconds * 75 / 1000; if (f <= previous) f = previous + 1; previous = f; sb.AppendLine("  TRACK " + (i + 1).ToString("00") + " AUDIO"); sb.AppendLine("    PERFORMER " + Quote(entries[i].Artist)); sb.AppendLine("    TITLE " + Quote(entries[i].Title)); sb.AppendLine("    INDEX 01 " + (f / (75 * 60)).ToString("00") + ":" + ((f / 75) % 60).ToString("00") + ":" + (f % 75).ToString("00")); } return sb.ToString(); }
        static string CsvValue(string v) { return "\"" + (v ?? "").Replace("\"", "\"\"") + "\""; }
        /// <summary>
        /// The offset column uses ClockText, which TryParseClock reads back; album and year are
        /// left empty.
        /// </summary>
        public static string CsvText(IList<CueEntry> entries)
        { var sb = new StringBuilder(); sb.AppendLine("offset,media_type,title,artist,album,year"); foreach (var e in entries) sb.AppendLine(ClockText(e.OffsetMilliseconds) + ",music," + CsvValue(e.Title) + "," + CsvValue(e.Artist) + ",,"); return sb.ToString(); }
        /// <summary>
        /// Replaces each character the file system rejects with an underscore, then trims and drops
        /// trailing dots.
        /// </summary>
        public static string SafeShowName(string name) { string s = (name ?? "").Trim(); foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_'); return s.Trim().TrimEnd('.'); }

        /// <summary>
        /// Copies the raw MPEG frames of each segment into one file without re-encoding, leaving
        /// out a leading ID3v2 tag and a first header-only frame. Output goes to a ".joining" file
        /// that replaces outputPath only after every segment is copied; on any failure that file is
        /// deleted and the exception is rethrown. progress receives the zero-based segment index
        /// before each segment.
        /// </summary>
        public static List<long> JoinMp3(IList<string> segmentPaths, string outputPath, Action<int> progress)
        {
            // The first audio frame written sets the sample rate and channel mode that every later
            // frame, in any segment, must match.
            var lengths = new List<long>(); string temp = outputPath + ".joining"; int sampleRate = 0; NAudio.Wave.Mp3Frame firstFrame = null;
            try { using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                { for (int n = 0; n < segmentPaths.Count; n++) { if (progress != null) progress(n); long samples = 0; int rate = 0;
                    using (var input = new FileStream(segmentPaths[n], FileMode.Open, FileAccess.Read, FileShare.Read)) { SkipId3v2(input); bool first = true; NAudio.Wave.Mp3Frame f;
                        while ((f = NAudio.Wave.Mp3Frame.LoadFromStream(input)) != null) { if (first) { first = false; if (IsInfoFrame(f)) continue; }
                            if (firstFrame == null) { firstFrame = f; sampleRate = f.SampleRate; }
                            else if (f.SampleRate != sampleRate || f.ChannelMode != firstFrame.ChannelMode) throw new InvalidOperationException(Path.GetFileName(segmentPaths[n]) + " was recorded with different audio settings (" + f.SampleRate + " Hz) than the first segment (" + sampleRate + " Hz), so they cannot be joined.");
                            // Per-segment samples are counted so the segment's duration can be
                            // returned for Merge.
                            rate = f.SampleRate; output.Write(f.RawData, 0, f.RawData.Length); samples += f.SampleCount; } }
                    // A length is samples*1000/rate: 1000 frames of 1152 samples at 44100 Hz gives
                    // about 26122 ms, and a segment with no frames gives 0. An existing output is
                    // deleted first because File.Move will not overwrite a file.
                    lengths.Add(rate <= 0 ? 0 : (long)Math.Round(samples * 1000.0 / rate)); } } if (File.Exists(outputPath)) File.Delete(outputPath); File.Move(temp, outputPath); return lengths; }
            catch { try { if (File.Exists(temp)) File.Delete(temp); } catch { } throw; } }

        /// <summary>
        /// The ID3v2 size is four 7-bit bytes and leaves out the 10-byte header, plus a 10-byte
        /// footer when flag bit 0x10 is set: size bytes 00 00 02 01 give 257, so reading resumes at
        /// start + 267. Without a tag the stream is rewound to where it was.
        /// </summary>
        static void SkipId3v2(Stream s)
        { long start = s.Position; byte[] h = new byte[10];
            if (s.Read(h, 0, 10) == 10 && h[0] == (byte)'I' && h[1] == (byte)'D' && h[2] == (byte)'3') { int size = ((h[6]&127)<<21)|((h[7]&127)<<14)|((h[8]&127)<<7)|(h[9]&127); s.Position = start + 10 + size + (((h[5]&0x10)!=0)?10:0); } else s.Position = start; }
        /// <summary>
        /// Looks for a Xing, Info or VBRI marker in the first 64 bytes after the 4-byte frame
        /// header; a first frame carrying one is skipped so it is not copied into the joined audio.
        /// </summary>
        static bool IsInfoFrame(NAudio.Wave.Mp3Frame f)
        { var r = f.RawData; for (int o=4;o+4<=Math.Min(r.Length,64);o++) if ((r[o]==(byte)'X'&&r[o+1]==(byte)'i'&&r[o+2]==(byte)'n'&&r[o+3]==(byte)'g')||(r[o]==(byte)'I'&&r[o+1]==(byte)'n'&&r[o+2]==(byte)'f'&&r[o+3]==(byte)'o')||(r[o]==(byte)'V'&&r[o+1]==(byte)'B'&&r[o+2]==(byte)'R'&&r[o+3]==(byte)'I')) return true; return false; }
    }
}
