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
    /// Music Box's separation rules, the artist keys they compare and the playlist reader. Breaks
    /// and CompliantShuffle judge a track exactly as MusicBoxControl.Eligible does: times run from
    /// the start of one play to the start of the next, an hour rule blocks while start - last start
    /// &lt; hours × 3600, the file track rule while index - last index &lt;= tracks, and a rule
    /// given 0 is off.
    /// </summary>
    public static class MusicBoxRules
    {
        // Where a lead artist ends: "A with B", "A & B", "A feat. B", "A ft B", "A featuring B",
        // "A duet with B" and "A vs. B" all count as A ("Little Feat" stays whole).
        private static readonly Regex Joiner = new Regex(@"\s+(?:duet\s+with|with|featuring|feat\.?|ft\.?|vs\.?)\s+(?=\S)|\s*&", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly HashSet<string> Suffixes = new HashSet<string> { "jr", "sr", "ii", "iii" };
        private static readonly HashSet<string> GroupWords = new HashSet<string> { "family" };

        /// <summary>The artist of a file named "Artist - Title" (a leading track number is skipped), or null.</summary>
        public static string ArtistFromFileName(string path)
        {
            string name = Path.GetFileNameWithoutExtension((path ?? "").Replace('\\', '/'));
            string[] parts = name.Split(new[] { " - " }, StringSplitOptions.None).Select(x => x.Trim()).ToArray();
            if (parts.Length >= 3 && parts[0].All(char.IsDigit)) parts = parts.Skip(1).ToArray();
            return parts.Length >= 2 && parts[0].Length > 0 && parts[1].Length > 0 ? parts[0] : null;
        }

        /// <summary>The last names typed in the box (commas, semicolons or new lines between them), as LastNameKey gives them.</summary>
        public static HashSet<string> ParseLastNames(string text)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            foreach (string part in (text ?? "").Split(',', ';', '\n', '\r'))
            {
                string key = LastNameKey(part);
                if (key.Length > 0) names.Add(key);
            }
            return names;
        }

        /// <summary>
        /// The lead artist for "same artist": cut at with / &amp; / feat. and the like, lower case,
        /// punctuation removed, a leading "the" dropped. "The Beatles" and "BEATLES!" share a key.
        /// </summary>
        public static string LeadArtistKey(string artist)
        {
            return string.Join(" ", LeadWords(artist));
        }

        /// <summary>
        /// The lead artist's last name: Jr., Sr., II and III are skipped and a family group goes by
        /// its family name ("Hank Williams Jr." and "The Carter Family" give williams and carter).
        /// </summary>
        public static string LastNameKey(string artist)
        {
            List<string> words = LeadWords(artist);
            while (words.Count > 1 && (Suffixes.Contains(words[words.Count - 1]) || GroupWords.Contains(words[words.Count - 1]))) words.RemoveAt(words.Count - 1);
            return words.Count == 0 ? "" : words[words.Count - 1];
        }

        private static List<string> LeadWords(string artist)
        {
            string s = (artist ?? "").Replace('(', ' ').Replace('[', ' ').Trim();
            Match m = Joiner.Match(s);
            // A joiner at the very start ("& Friends") is part of the name, not a cut.
            if (m.Success && m.Index > 0) s = s.Substring(0, m.Index);
            StringBuilder b = new StringBuilder();
            foreach (char c in s.ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) b.Append(c);
                else if (char.IsWhiteSpace(c)) b.Append(' ');
            List<string> words = b.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count > 1 && words[0] == "the") words.RemoveAt(0);
            return words;
        }

        /// <summary>
        /// Every rule break in a playlist, one line per broken rule, naming the track, the earlier
        /// play it is too close to and the minimum. Rules given 0 are off; the last-name rule only
        /// keeps apart the names in lastNames.
        /// </summary>
        public static List<string> Breaks(List<MusicBoxTrack> tracks, double fileHours, int fileTracks, double titleHours, double artistHours, double lastNameHours, HashSet<string> lastNames)
        {
            Timeline line = new Timeline(fileHours, fileTracks, titleHours, artistHours, lastNameHours, lastNames);
            List<string> breaks = new List<string>();
            foreach (MusicBoxTrack t in tracks)
            {
                foreach (string b in line.Conflicts(t, false) ?? new List<string>())
                    breaks.Add("#" + (line.Index + 1) + " " + t.Artist + " - " + t.Title + ": " + b);
                line.Place(t);
            }
            return breaks;
        }

        /// <summary>
        /// A new random order of the tracks that keeps every rule. Tracks that cannot be placed
        /// without a break are left out and returned in omitted (in their original order). Of up
        /// to attempts tries the one that places the most wins: one try in three goes through its
        /// random order taking the first track that fits, the others take the fitting track whose
        /// artist was heard longest ago (then the artist with most tracks waiting), which spreads
        /// crowded artists before they run out of room.
        /// </summary>
        public static List<MusicBoxTrack> CompliantShuffle(List<MusicBoxTrack> tracks, double fileHours, int fileTracks, double titleHours, double artistHours, Random random, out List<MusicBoxTrack> omitted, int attempts = 40, double lastNameHours = 0, HashSet<string> lastNames = null)
        {
            List<MusicBoxTrack> best = new List<MusicBoxTrack>();
            Dictionary<MusicBoxTrack, string[]> keys = new Dictionary<MusicBoxTrack, string[]>();
            for (int a = 0; a < Math.Max(1, attempts) && best.Count < tracks.Count; a++)
            {
                Timeline line = new Timeline(fileHours, fileTracks, titleHours, artistHours, lastNameHours, lastNames, keys);
                List<MusicBoxTrack> left = tracks.OrderBy(x => random.Next()).ToList(), placed = new List<MusicBoxTrack>();
                Dictionary<string, int> waiting = left.GroupBy(line.ArtistKey).ToDictionary(x => x.Key, x => x.Count());
                while (left.Count > 0)
                {
                    MusicBoxTrack pick = a % 3 == 0 ? left.FirstOrDefault(line.Allows)
                        : left.Where(line.Allows).OrderBy(line.Heard).ThenByDescending(x => waiting[line.ArtistKey(x)]).FirstOrDefault();
                    // Nothing fits: time only moves by placing a track, so nothing ever will.
                    if (pick == null) break;
                    line.Place(pick);
                    placed.Add(pick);
                    left.Remove(pick);
                    waiting[line.ArtistKey(pick)]--;
                }
                if (placed.Count > best.Count) best = placed;
            }
            // Count per track object, so a track listed twice is matched twice.
            Dictionary<MusicBoxTrack, int> used = best.GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
            omitted = tracks.Where(x => { int n; if (!used.TryGetValue(x, out n) || n == 0) return true; used[x] = n - 1; return false; }).ToList();
            return best;
        }

        /// <summary>
        /// Reads the lines of an .m3u / .m3u8 as Export writes them: "#EXTINF:seconds,Artist - Title",
        /// any other "#" lines (kept as the next track's MetaLine), then the path. Relative paths
        /// are taken against the playlist's folder; rooted paths, drive paths and URLs as listed.
        /// A track without #EXTINF gets its names from its file name and a length of 0.
        /// </summary>
        public static List<MusicBoxTrack> ReadPlaylist(string[] lines, string folder)
        {
            List<MusicBoxTrack> tracks = new List<MusicBoxTrack>();
            string info = null;
            List<string> meta = new List<string>();
            foreach (string raw in lines ?? new string[0])
            {
                string s = raw.Trim().TrimStart('\uFEFF');
                if (s.Length == 0 || s.StartsWith("#EXTM3U", StringComparison.OrdinalIgnoreCase)) continue;
                if (s.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase)) { info = s.Substring(8); continue; }
                if (s.StartsWith("#")) { meta.Add(s); continue; }
                string path = s;
                bool asListed = Path.IsPathRooted(s) || s.Contains("://") || Regex.IsMatch(s, @"^[A-Za-z]:[\\/]");
                if (!asListed && !string.IsNullOrEmpty(folder)) try { path = Path.GetFullPath(Path.Combine(folder, s)); } catch (ArgumentException) { }
                MusicBoxTrack t = new MusicBoxTrack { Path = path, Album = "", MetaLine = meta.Count == 0 ? null : string.Join("\r\n", meta) };
                string names = null;
                if (info != null)
                {
                    // "#EXTINF:245,..." (attributes after the seconds are passed over; -1 means unknown).
                    int comma = info.IndexOf(',');
                    double d;
                    if (double.TryParse((comma < 0 ? info : info.Substring(0, comma)).Trim().Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d > 0) t.Duration = TimeSpan.FromSeconds(d);
                    if (comma >= 0) names = info.Substring(comma + 1).Trim();
                }
                // "Artist - Title" from #EXTINF (so names edited in the console stay); without
                // #EXTINF the file name stands in, as Scan does for a file without tags.
                int dash = names == null ? -1 : names.IndexOf(" - ", StringComparison.Ordinal);
                t.Artist = dash > 0 ? names.Substring(0, dash).Trim() : ArtistFromFileName(s) ?? "Unknown Artist";
                t.Title = dash > 0 ? names.Substring(dash + 3).Trim() : !string.IsNullOrEmpty(names) ? names : Path.GetFileNameWithoutExtension(s.Replace('\\', '/'));
                tracks.Add(t);
                info = null;
                meta.Clear();
            }
            return tracks;
        }

        private static string Clock(double seconds)
        {
            return new MusicBoxTrack { Duration = TimeSpan.FromSeconds(Math.Max(0, seconds)) }.DisplayDuration;
        }

        /// <summary>
        /// When each file, title, lead artist and listed last name last started, as Generate keeps
        /// them: files and titles ignore case, artists and last names go by their keys.
        /// </summary>
        private sealed class Timeline
        {
            private static readonly string[] RuleNames = { "same file", "same file", "same title", "same artist", "same last name" };
            // Per rule: file hours, file tracks, title, artist and last-name hours.
            private readonly double[] limits;
            private readonly HashSet<string> lastNames;
            // Started plays (index, seconds) by file, title, lead artist and listed last name.
            private readonly Dictionary<string, Tuple<int, double>>[] lines = {
                new Dictionary<string, Tuple<int, double>>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, Tuple<int, double>>(StringComparer.OrdinalIgnoreCase),
                new Dictionary<string, Tuple<int, double>>(StringComparer.Ordinal), new Dictionary<string, Tuple<int, double>>(StringComparer.Ordinal) };
            // The file, title, lead-artist and last-name keys of each track, worked out once.
            private readonly Dictionary<MusicBoxTrack, string[]> keys;
            public int Index;
            public double Elapsed;

            public Timeline(double fileHours, int fileTracks, double titleHours, double artistHours, double lastNameHours, HashSet<string> lastNames, Dictionary<MusicBoxTrack, string[]> keys = null)
            {
                limits = new[] { fileHours, fileTracks, titleHours, artistHours, lastNameHours };
                this.lastNames = lastNames ?? new HashSet<string>();
                this.keys = keys ?? new Dictionary<MusicBoxTrack, string[]>();
            }

            private string[] KeysOf(MusicBoxTrack t)
            {
                string[] k;
                if (!keys.TryGetValue(t, out k)) keys[t] = k = new[] { t.Path ?? "", t.Title ?? "", LeadArtistKey(t.Artist), LastNameKey(t.Artist) };
                return k;
            }

            public string ArtistKey(MusicBoxTrack t) { return KeysOf(t)[2]; }

            /// <summary>When the track's lead artist last started, or -1 if not yet.</summary>
            public double Heard(MusicBoxTrack t)
            {
                Tuple<int, double> prev;
                return lines[2].TryGetValue(ArtistKey(t), out prev) ? prev.Item2 : -1;
            }

            public bool Allows(MusicBoxTrack t) { return Conflicts(t, true) == null; }

            /// <summary>
            /// What starting the track now would break, or null when nothing; with stop, the check
            /// ends at the first break. Hour rules: start - last start &lt; hours; file track rule:
            /// index - last index &lt;= tracks (0 turns a rule off).
            /// </summary>
            public List<string> Conflicts(MusicBoxTrack t, bool stop)
            {
                List<string> found = null;
                string[] k = KeysOf(t);
                for (int rule = 0; rule < 5; rule++)
                {
                    Tuple<int, double> prev;
                    if (!lines[Math.Max(0, rule - 1)].TryGetValue(k[Math.Max(0, rule - 1)], out prev)) continue;
                    if (rule == 1 ? Index - prev.Item1 > limits[1] : Elapsed - prev.Item2 >= limits[rule] * 3600) continue;
                    if (stop) return new List<string>();
                    (found = found ?? new List<string>()).Add(RuleNames[rule] + " as #" + (prev.Item1 + 1) + (rule == 1
                        ? ", only " + (Index - prev.Item1 - 1) + " track(s) between (minimum " + limits[1] + ")"
                        : ", " + Clock(Elapsed - prev.Item2) + " apart (minimum " + limits[rule].ToString("0.##", CultureInfo.InvariantCulture) + " h)"));
                }
                return found;
            }

            public void Place(MusicBoxTrack t)
            {
                Tuple<int, double> now = Tuple.Create(Index, Elapsed);
                string[] k = KeysOf(t);
                for (int i = 0; i < 3; i++) lines[i][k[i]] = now;
                if (lastNames.Contains(k[3])) lines[3][k[3]] = now;
                Elapsed += t.Duration.TotalSeconds;
                Index++;
            }
        }
    }
}
