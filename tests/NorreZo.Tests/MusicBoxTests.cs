/*
 * Exercises the music box: scanning a temp folder of generated songs, generating under the spacing
 * rules, M3U export and re-read, the rule checker Breaks, the rule-keeping CompliantShuffle,
 * presets, and the text helpers imported statically from MusicBoxRules. The control's private
 * fields and methods are reached by reflection through Get and Call. Breaks takes file hours, file
 * track gap, title hours, artist hours, last-name hours and names. CompliantShuffle takes file
 * hours, track gap, title hours, artist hours, a Random, the omitted list and 40, then last-name
 * hours and names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NAudio.Lame;
using NAudio.Wave;
using Xunit;
using static NorreZo.MusicBoxRules;

namespace NorreZo.Tests
{
    public class MusicBoxTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Private).GetValue(o);
        static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Private).Invoke(o, args);

        // A silent song, WAV (2 kHz 8-bit: small) or MP3 (LameMP3FileWriter stand-in), tagged with TagLib.
        static void Song(string dir, string name, string artist, string title, int seconds = 180)
        {
            string path = Path.Combine(dir, name);
            // Writes silence sized by bytes per second: 8 kHz 16-bit mono is 16000 bytes and 2 kHz
            // 8-bit mono is 2000. So 180 s gives a three-minute file and 0 s gives an empty one.
            if (name.EndsWith(".mp3"))
                using (var w = new LameMP3FileWriter(path, new WaveFormat(8000, 16, 1), 8)) for (int s = 0; s < seconds; s++) w.Write(new byte[16000], 0, 16000);
            else
                using (var w = new WaveFileWriter(path, new WaveFormat(2000, 8, 1))) for (int s = 0; s < seconds; s++) w.Write(new byte[2000], 0, 2000);
            // An empty artist means the file gets no tags, so scanning must fall back on the file
            // name.
            if (artist != "")
                using (var f = TagLib.File.Create(path)) { f.Tag.Performers = new[] { artist }; f.Tag.Title = title; f.Tag.Album = "Test Album"; f.Save(); }
        }

        // The text MusicBoxControl.Export writes (Export itself sits behind a SaveFileDialog).
        static string M3u(IEnumerable<MusicBoxTrack> list)
        {
            // Follows Export's layout: duration rounded to whole seconds (179.6 s writes 180),
            // then "artist - title", any meta lines, then the path, each line ending in CR LF.
            var sb = new StringBuilder("#EXTM3U\r\n");
            foreach (var t in list)
                sb.Append("#EXTINF:" + (int)Math.Round(t.Duration.TotalSeconds) + "," + t.Artist + " - " + t.Title + "\r\n" + (string.IsNullOrEmpty(t.MetaLine) ? "" : t.MetaLine + "\r\n") + t.Path + "\r\n");
            return sb.ToString();
        }

        static string Row(MusicBoxTrack t) => (t.Path + "|" + t.Artist + "|" + t.Title + "|" + Math.Round(t.Duration.TotalSeconds) + "|" + t.MetaLine);

        // Scan a folder, generate under the rules, export and read back, shuffle a saved
        // playlist, presets (file round trip, older file, settings kept on close).
        [Fact]
        public void ScanGenerateExportShuffleAndPresets()
        {
            TestHome.Fresh();
            // Closing the control writes last.mbpreset and last-playlist.txt here, and the test
            // reads both at the end.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Music Box Pro");
            string music = TestHome.Temp();
            Directory.CreateDirectory(Path.Combine(music, "More"));
            // Appending "||" before splitting gives an entry without tags an empty artist and
            // title, so Song writes that file untagged.
            foreach (string song in new[] { "a.wav|Johnny Cash|Ring of Fire", "b.wav|JOHNNY CASH with The Tennessee Two|Big River", "c.mp3|Johnny Cash & June Carter|Jackson",
                "d.wav|June Carter|Wildwood Flower", "e.wav|The Carter Family|Sunny Side", "f.WAV|Hank Williams Jr.|Family Tradition", "g.wav|Hank Williams|Jambalaya",
                "h.wav|Dolly Parton|Jolene", "More/Merle Haggard - Mama Tried.wav", "More/j.wav|Emmylou Harris|ring of fire" })
                Song(music, (song + "||").Split('|')[0], (song + "||").Split('|')[1], (song + "||").Split('|')[2]);
            // A zero-length file, a broken MP3 and a text file. The first two are reported as
            // skipped, and the text file is not counted, leaving 10 songs (the upper-case .WAV
            // included).
            Song(music, "More/silent.wav", "Nobody", "Nothing", 0);
            File.WriteAllText(Path.Combine(music, "broken.mp3"), "not audio");
            File.WriteAllText(Path.Combine(music, "notes.txt"), "not a song");

            var old = SynchronizationContext.Current;
            var form = new Form { Width = 1200, Height = 760 };
            var box = new MusicBoxControl();
            try
            {
                form.Controls.Add(box);
                form.Show();
                // The context goes in after Show, so Scan's continuations run on this thread as
                // the loop pumps messages, and GetResult rethrows any failure.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Get<TextBox>(box, "folder").Text = music;
                var scan = (Task)Call(box, "Scan");
                while (!scan.IsCompleted) { Application.DoEvents(); Thread.Sleep(5); }
                scan.GetAwaiter().GetResult();
                var library = Get<List<MusicBoxTrack>>(box, "library");
                Assert.Equal(10, library.Count);
                Assert.Contains("Skipped 2 unreadable or zero-length files.", Get<TextBox>(box, "log").Text);
                Assert.All(library, t => Assert.InRange(t.Duration.TotalSeconds, 179, 182));
                Assert.Equal("3:00", library.First(t => t.Path.EndsWith("a.wav")).DisplayDuration);
                Assert.Contains(library, t => t.Path.EndsWith("c.mp3") && t.Artist + t.Title + t.Album == "Johnny Cash & June CarterJacksonTest Album");
                // An untagged file gets its artist from the name before " - ", the whole name as
                // title and "Unknown Album".
                Assert.Contains(library, t => t.Artist + "|" + t.Title + "|" + t.Album == "Merle Haggard|Merle Haggard - Mama Tried|Unknown Album");

                // All files, default rules (file 4 h / 25 tracks, title 4 h, artist 1 h), last names
                // Carter, Williams 1 h: half an hour holds one of each.
                Get<CheckBox>(box, "noLastName").Checked = true;
                Get<TextBox>(box, "lastNamesBox").Text = "carter, WILLIAMS";
                Call(box, "Generate");
                var playlist = Get<BindingList<MusicBoxTrack>>(box, "playlist").ToList();
                string log = Get<TextBox>(box, "log").Text;
                // There are eight distinct lead artists, because three songs share one. That drops
                // to six when both carter names and both williams names count once each. The two
                // same-title songs, which differ only in case, can cost one more, hence five or
                // six.
                Assert.InRange(playlist.Count, 5, 6);
                Assert.Equal(playlist.Count, playlist.Select(t => LeadArtistKey(t.Artist)).Distinct().Count());
                // LastNameKey maps both carter artists to carter, so only one of them may appear.
                Assert.Single(playlist, t => LastNameKey(t.Artist) == "carter");
                Assert.Single(playlist, t => LastNameKey(t.Artist) == "williams");
                Assert.Contains("Rules prevented adding more tracks.", log);
                Assert.Contains("Rule check: every checked rule is kept.", log);
                HashSet<string> names = ParseLastNames("Carter, Williams");
                // With file 4 h, 25 tracks between, title 4 h, artist 1 h and last name 1 h, no
                // break is reported.
                Assert.Empty(Breaks(playlist, 4, 25, 4, 1, 1, names));

                // Export as .m3u8 (BOM, CR LF) and read it back.
                string lists = TestHome.Temp(), saved = Path.Combine(lists, "Generated.m3u8");
                // UTF8Encoding(true) writes a BOM, which ReadPlaylist must tolerate.
                File.WriteAllText(saved, M3u(playlist), new UTF8Encoding(true));
                Assert.Equal(playlist.Select(Row), ReadPlaylist(File.ReadAllLines(saved), lists).Select(Row));

                // Shuffle a saved playlist of every song twice: every rule kept, the rest left out.
                File.WriteAllText(saved, M3u(library.Concat(library)), new UTF8Encoding(true));
                var twice = ReadPlaylist(File.ReadAllLines(saved), lists);
                List<MusicBoxTrack> omitted;
                // Twenty entries (each song twice); seed 7 fixes the outcome at 6 tracks kept and
                // the other 14 returned as omitted.
                var shuffled = CompliantShuffle(twice, 4, 25, 4, 1, new Random(7), out omitted, 40, 1, names);
                Assert.Empty(Breaks(shuffled, 4, 25, 4, 1, 1, names));
                Assert.Equal(new[] { 6, 14 }, new[] { shuffled.Count, omitted.Count });
                var grid = Get<BindingList<MusicBoxTrack>>(box, "playlist");
                grid.Clear();
                foreach (var t in shuffled) grid.Add(t);
                // The control's own check, run on the shuffled list placed in its grid, reports 0.
                Assert.Equal(0, Call(box, "CheckRules", "Rule check"));

                // Presets: every field changed, through a file into a fresh control; an older file
                // keeps the defaults of the fields it lacks.
                foreach (FieldInfo f in typeof(MusicBoxControl).GetFields(Private))
                    if (f.GetValue(box) is CheckBox) ((CheckBox)f.GetValue(box)).Checked ^= true;
                    else if (f.GetValue(box) is NumericUpDown) ((NumericUpDown)f.GetValue(box)).Value += 2;
                // Every check box was flipped and every numeric box raised by 2, so each preset
                // field differs from its default. A field that failed to travel through the file
                // would therefore show.
                var mine = (MusicBoxPreset)Call(box, "Current");
                string preset = Path.Combine(lists, "Mine.mbpreset");
                Call(box, "Serialize", preset, mine);
                using (var other = new MusicBoxControl())
                {
                    // A fresh control applies the file's preset, and its Current must equal the
                    // first one field by field.
                    Call(other, "Apply", Call(other, "Deserialize", preset));
                    var again = (MusicBoxPreset)Call(other, "Current");
                    foreach (FieldInfo f in typeof(MusicBoxPreset).GetFields()) Assert.True(Equals(f.GetValue(mine), f.GetValue(again)), f.Name);
                }
                File.WriteAllText(preset, "<MusicBoxPreset><Folder>X</Folder><ArtistHours>3</ArtistHours></MusicBoxPreset>");
                var o = (MusicBoxPreset)Call(box, "Deserialize", preset);
                // Fields missing from the older file keep their defaults: last-name rule off at 1
                // h, no names, 25 tracks, use-all on.
                Assert.Equal(new object[] { "X", 3M, false, 1M, "", 25, true }, new object[] { o.Folder, o.ArtistHours, o.NoLastNameHours, o.LastNameHours, o.LastNames, o.RepeatTracks, o.UseAll });
            }
            finally
            {
                form.Close();
                form.Dispose();
                SynchronizationContext.SetSynchronizationContext(old);
            }
            // Closing saved the settings, and the generated playlist is the exclusion history.
            Assert.Equal("carter, WILLIAMS", ((MusicBoxPreset)Call(box, "Deserialize", Path.Combine(appData, "last.mbpreset"))).LastNames);
            Assert.InRange(File.ReadAllLines(Path.Combine(appData, "last-playlist.txt")).Length, 5, 6);
        }

        // A Generate click that arrives while a run pumps messages starts no second run inside it.
        [Fact]
        public void GenerateIgnoresAClickWhileItRuns()
        {
            TestHome.Fresh();
            using (var form = new Form { Width = 1200, Height = 760 })
            {
                var box = new MusicBoxControl();
                form.Controls.Add(box);
                form.Show();
                // Ten three-minute tracks with distinct artists and titles.
                for (int i = 0; i < 10; i++) Get<List<MusicBoxTrack>>(box, "library").Add(new MusicBoxTrack { Path = "/m/" + i + ".mp3", Title = "T" + i, Artist = "A" + i, Duration = TimeSpan.FromMinutes(3) });
                // With every rule off except the one-hour limit, a run places 60 / 3 = 20 tracks,
                // reusing the ten.
                foreach (string rule in new[] { "noRepeatHours", "noRepeatTracks", "noTitle", "noArtist", "noLastName", "excludeLast", "useAll" }) Get<CheckBox>(box, rule).Checked = false;
                Get<CheckBox>(box, "limitHours").Checked = true;
                Get<NumericUpDown>(box, "hours").Value = 1;
                // Handled at the run's tenth placement, when it pumps messages.
                box.BeginInvoke((Action)(() => Get<Button>(box, "generate").PerformClick()));
                Call(box, "Generate");
                // Exactly 20 means the queued click added no second run's tracks, and the button
                // ends enabled.
                Assert.Equal(20, Get<BindingList<MusicBoxTrack>>(box, "playlist").Count);
                Assert.True(Get<Button>(box, "generate").Enabled);
            }
        }

        /// <summary>
        /// The lead key is lower case with a leading "the" and punctuation dropped, cut before
        /// with, &amp;, feat. or featuring, while a band name ending in Feat stays whole. The
        /// last-name key is the lead key's last word, skipping Jr, III and a trailing Family. Null
        /// gives empty strings.
        /// </summary>
        [Theory]
        [InlineData("Glen Campbell WITH Russ Taff", "glen campbell", "campbell")]
        [InlineData("Johnny Cash & June Carter", "johnny cash", "cash")]
        [InlineData("Kenny Rogers feat. Wynonna Judd", "kenny rogers", "rogers")]
        [InlineData("Willie Nelson (featuring Ray Charles)", "willie nelson", "nelson")]
        [InlineData("  The BEATLES! ", "beatles", "beatles")]
        [InlineData("Little Feat", "little feat", "feat")]
        [InlineData("Hank Williams Jr.", "hank williams jr", "williams")]
        [InlineData("Loudon Wainwright III", "loudon wainwright iii", "wainwright")]
        [InlineData("The Carter Family", "carter family", "carter")]
        [InlineData(null, "", "")]
        public void LeadArtistAndLastNameKeys(string artist, string lead, string last)
        {
            Assert.Equal(lead, LeadArtistKey(artist));
            Assert.Equal(last, LastNameKey(artist));
        }

        /// <summary>
        /// The artist is the file-name part before " - ", after any leading track number; with no
        /// separator the result is null.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Music\Merle Haggard - Mama Tried.mp3", "Merle Haggard")]
        [InlineData("/music/01 - Merle Haggard - Mama Tried.wav", "Merle Haggard")]
        [InlineData("/music/Mama Tried.wav", null)]
        public void ArtistFromFileNameAndTypedLastNames(string path, string artist)
        {
            Assert.Equal(artist, ArtistFromFileName(path));
            // Commas and semicolons separate entries. Each entry is trimmed and lower-cased,
            // empties are dropped, "williams jr." reduces to williams, "The Carter Family" to
            // carter, and the repeated carter appears once.
            Assert.Equal(new[] { "carter", "cash", "williams" }, ParseLastNames("Cash, CARTER ,, williams jr.;The Carter Family").OrderBy(x => x));
        }

        static MusicBoxTrack T(string path, string artist, string title, int minutes) =>
            new MusicBoxTrack { Path = path, Artist = artist, Title = title, Duration = TimeSpan.FromMinutes(minutes) };

        // Rules file 2 h / 2 tracks, title 1 h, artist and last name (Carter) 0.5 h: the list breaks
        // each once; with one rule on, exactly its break is reported.
        [Theory]
        [InlineData(0, "#7 Johnny Cash - Ring of Fire: same file as #1, 1:50:00 apart (minimum 2 h)")]
        [InlineData(1, "#9 Johnny Cash - Ring of Fire: same file as #7, only 1 track(s) between (minimum 2)")]
        [InlineData(2, "#12 Emmylou Harris - coat of many colors: same title as #10, 10:00 apart (minimum 1 h)")]
        [InlineData(3, "#11 DOLLY PARTON with Porter Wagoner - Jackson: same artist as #10, 5:00 apart (minimum 0.5 h)")]
        [InlineData(4, "#14 The Carter Family - Sunny Side: same last name as #13, 5:00 apart (minimum 0.5 h)")]
        public void BreaksFindEachRuleAndShuffleKeepsThem(int rule, string expected)
        {
            // Start times in minutes: #1 0 (60 long), #2 to #6 60 to 100, #7 110, #8 170 (60
            // long), #9 230, #10 290, then every 5 (#11 295 to #14 310). Gaps are measured start
            // to start, so #1 to #7 is 1:50, #10 to #12 is 10 min, and #10 to #11 and #13 to #14
            // are 5 min each.
            var a = T("a", "Johnny Cash", "Ring of Fire", 60);
            var list = new List<MusicBoxTrack> { a, T("b", "Kris Kristofferson", "Sunday Morning", 10), T("c", "Willie Nelson", "On the Road", 10),
                T("d", "Dolly Parton", "Jolene", 10), T("e", "Emmylou Harris", "Boulder", 10), T("f", "Merle Haggard", "Mama Tried", 10),
                a, T("g", "Glen Campbell", "Gentle on My Mind", 60), a, T("k", "Dolly Parton", "Coat of Many Colors", 5),
                T("l", "DOLLY PARTON with Porter Wagoner", "Jackson", 5), T("n", "Emmylou Harris", "coat of many colors", 5),
                T("o", "June Carter", "Wildwood Flower", 5), T("p", "The Carter Family", "Sunny Side", 5) };
            // on holds every rule's value; only keeps the rule under test and zeros the rest.
            double[] on = { 2, 2, 1, 0.5, 0.5 }, only = new double[5];
            only[rule] = on[rule];
            var names = new HashSet<string> { "carter" };
            // Passes the five values in on/only order to Breaks, casting the track gap to int.
            Func<List<MusicBoxTrack>, double[], HashSet<string>, List<string>> breaks = (l, r, n) => Breaks(l, r[0], (int)r[1], r[2], r[3], r[4], n);
            Assert.Equal(5, breaks(list, on, names).Count);
            Assert.Equal(new[] { expected }, breaks(list, only, names));
            // Without listed names the carter break vanishes, leaving four.
            Assert.Equal(4, breaks(list, on, new HashSet<string>()).Count); // names not listed are never kept apart

            // Shuffled under all rules: no break, nothing lost; four plays of the hour-long file need
            // more than the other songs fill between them, so some is left out.
            list.Add(a);
            List<MusicBoxTrack> omitted;
            var shuffled = CompliantShuffle(list, on[0], (int)on[1], on[2], on[3], new Random(rule), out omitted, 40, on[4], names);
            Assert.Empty(breaks(shuffled, on, names));
            Assert.NotEmpty(omitted);
            // Each distinct track appears as often in shuffled plus omitted as in the input, so
            // nothing is added or dropped.
            Assert.All(list.Distinct(), t => Assert.Equal(list.Count(x => x == t), shuffled.Count(x => x == t) + omitted.Count(x => x == t)));
        }

        [Fact]
        public void ReadPlaylistKeepsMetaLinesAndResolvesRelativePaths()
        {
            string dir = TestHome.Temp();
            // Covers a BOM before the header, a title containing " - ", a blank line, #EXTINF of
            // -1 without an artist, repeated meta lines, absolute Unix and Windows paths, and a
            // URL.
            string[] lines = { "\uFEFF#EXTM3U", "#EXTINF:245,Johnny Cash - Ring of Fire - Live", "#EXTVLCOPT:start-time=5", "Songs/ring.mp3", "",
                "#EXTINF:-1,Just A Title", "#EXTBRX:edited", "#EXTBRX:twice", "/abs/Dolly Parton - Jolene.mp3",
                @"C:\Music\Merle Haggard - Mama Tried.mp3", "http://radio.example/stream" };
            var t = ReadPlaylist(lines, dir);
            // The first " - " splits artist from title, and relative paths join the list's folder.
            // A length of -1 becomes 0, and a missing artist comes from the file name. Meta lines
            // join with CR LF, and a URL gets "Unknown Artist" with its last path segment as
            // title.
            Assert.Equal(new[] {
                Path.Combine(dir, "Songs", "ring.mp3") + "|Johnny Cash|Ring of Fire - Live|245|#EXTVLCOPT:start-time=5",
                "/abs/Dolly Parton - Jolene.mp3|Dolly Parton|Just A Title|0|#EXTBRX:edited\r\n#EXTBRX:twice",
                @"C:\Music\Merle Haggard - Mama Tried.mp3|Merle Haggard|Merle Haggard - Mama Tried|0|",
                "http://radio.example/stream|Unknown Artist|stream|0|" }, t.Select(Row));
            // Written out again as Export does, the extra lines come back unchanged.
            Assert.Equal(t.Select(Row), ReadPlaylist(M3u(t).Split(new[] { "\r\n" }, StringSplitOptions.None), dir).Select(Row));
        }
    }
}
