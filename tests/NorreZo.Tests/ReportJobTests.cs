/*
 * Checks the studio program's helpers by building inputs by hand, calling one static method or
 * small window, and comparing the exact text, numbers or pixels that come back. The helpers at the
 * top write daily log CSV with the Details text in column 25. Several tests feed that CSV through
 * the log reader into the last-played map or the daily summary. The report tests look for expected
 * lines inside larger texts with Assert.Contains, so any change to wording, spacing or line breaks
 * in a report fails them. Tests share no state; each one builds its own objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace NorreZo.Tests
{
    public class ReportJobTests
    {
        /// <summary>
        /// Expected multi-line text is written with "\n" or NL and converted, so the assertions
        /// match Environment.NewLine, the line break the builders are expected to emit.
        /// </summary>
        static readonly string NL = Environment.NewLine;
        /// <summary>
        /// Builds a (time, details) pair, the shape ReadEntries returns, so the summary tests can
        /// pass entries in directly without writing CSV.
        /// </summary>
        static KeyValuePair<string, string> E(string t, string v) { return new KeyValuePair<string, string>(t, v); }
        // A daily log CSV row: date, time, 23 empty fields, then the quoted Details field (column 25).
        static string LogRow(string date, string time, string details)
        { return date + "," + time + new string(',', 24) + "\"" + details.Replace("\"", "\"\"") + "\""; }
        /// <summary>
        /// The header names column 0 Date and column 1 Time, then has 23 empty columns and column
        /// 25 Details, which lines up with LogRow's 24 commas. Rows are joined with CRLF and the
        /// text ends with one.
        /// </summary>
        static string Log(params string[] rows) { return "Date,Time" + new string(',', 23) + ",Details\r\n" + string.Join("\r\n", rows) + "\r\n"; }
        /// <summary>
        /// Collapses each run of spaces to one, so report lines padded into aligned columns can be
        /// matched with single spaces.
        /// </summary>
        static string Flat(string s) { return Regex.Replace(s, " +", " "); }

        // The copied playlist: header, cleaned cells, lengths and the total line.
        [Fact]
        public void PlaylistCopyTextListsSongsAndTotal()
        {
            // The rows cover a tab and padding in a title, a CRLF in an artist, a null artist, a
            // half-second length, a length over an hour and a negative length.
            var lines = new List<PlaylistPrintLine> {
                new PlaylistPrintLine { Number = 1, Title = " Take\tFive ", Artist = "Dave\r\nBrubeck", Seconds = 324.4 },
                new PlaylistPrintLine { Number = 2, Title = "Jingle", Artist = null, Seconds = 0.5 },
                new PlaylistPrintLine { Number = 3, Title = "Long Mix", Artist = "DJ", Seconds = 3723 },
                new PlaylistPrintLine { Number = 4, Title = "Bad", Artist = "X", Seconds = -50 } };
            // The station is trimmed, a blank playlist name becomes "Current playlist", and the
            // stamp reads as weekday, month, day, year and 12-hour time; a blank line and the
            // tab-separated column header follow.
            string text = PlaylistPrintText.ClipboardText(lines, PlaylistPrintText.HeaderLines("  WXYZ ", " ", new DateTime(2026, 3, 6, 14, 5, 0)));
            // The tab becomes one space and the ends are trimmed, while CR and LF each become a
            // space ("Dave  Brubeck"). Both 0.5 s and -50 s show the dash. The total 324.4 + 0.5 +
            // 3723 = 4047.9 rounds to 4048 s, which is 1:07:28, so the negative row adds nothing.
            Assert.Equal(("WXYZ\nPlaylist: Current playlist\nFriday, March 6, 2026 2:05 PM\n\n#\tTITLE\tARTIST\tLENGTH\n" +
                "1\tTake Five\tDave  Brubeck\t5:24\n2\tJingle\t\t—\n3\tLong Mix\tDJ\t1:02:03\n4\tBad\tX\t—\n\n4 songs · total 1:07:28").Replace("\n", NL), text);
            // With a null station no station line is written, so the trimmed playlist name comes
            // first.
            Assert.Equal(new[] { "Playlist: Rock" }, PlaylistPrintText.HeaderLines(null, " Rock ", DateTime.Today).Take(1));
            Assert.Equal("0 songs · total 0:00:00", PlaylistPrintText.TotalLine(null));
            // One song takes the singular, and 0.6 s rounds up to one second in the total.
            Assert.Equal("1 song · total 0:00:01", PlaylistPrintText.TotalLine(new[] { new PlaylistPrintLine { Seconds = 0.6 } }));
            // 1,200 default lines, each with zero seconds, show the count with a thousands
            // separator.
            Assert.StartsWith("1,200 songs", PlaylistPrintText.TotalLine(Enumerable.Range(0, 1200).Select(i => new PlaylistPrintLine()).ToList()));
        }

        /// <summary>
        /// Lengths round to the nearest second before formatting: 59.5 becomes 1:00, and 3599.6
        /// becomes 3600, shown as 1:00:00. Hours appear only from one hour up, zero shows the dash,
        /// and 36000 s gives two-digit hours.
        /// </summary>
        [Theory]
        [InlineData(0, "—"), InlineData(0.6, "0:01"), InlineData(59.5, "1:00"), InlineData(3599.6, "1:00:00"), InlineData(36000, "10:00:00")]
        public void PlaylistLengthText(double seconds, string expected) { Assert.Equal(expected, PlaylistPrintText.LengthText(seconds)); }

        // The print columns share the width: all needs met, shared by need (kept above minimums), or minimums only.
        [Theory]
        [InlineData(300, 100, 80, 20, 20, 220, 80)]
        [InlineData(100, 120, 80, 20, 20, 60, 40)]
        [InlineData(100, 1000, 10, 20, 30, 70, 30)]
        [InlineData(100, 10, 1000, 40, 20, 40, 60)]
        [InlineData(50, 100, 100, 40, 30, 40, 30)]
        public void PlaylistFitSplitsWidth(int available, int needT, int needA, int minT, int minA, int title, int artist)
        {
            int t, a;
            // When 300 covers the needs of 100 + 80, the artist gets 80 and the title the
            // remaining 220. Needs of 200 over a width of 100 are cut in proportion: 120/200 and
            // 80/200 of 100 give 60 and 40. A proportional artist share of about 1 falls below its
            // minimum of 30, so it is held at 30 and the title gets 70; a title with minimum 40 is
            // held the same way. When the minimums 40 + 30 exceed 50, each column still gets its
            // minimum.
            PlaylistFitMath.Split(available, needT, needA, minT, minA, out t, out a);
            Assert.Equal(new[] { title, artist }, new[] { t, a });
        }

        // The daily log CSV gives time/details entries, and its playback starts feed the last-played map file.
        [Fact]
        public void DiagnosticLogFeedsEntriesAndLastPlayedMap()
        {
            // The second row repeats the first file in other letter case, with a space before the
            // semicolon and a comma in the quoted title. The third row holds doubled quotes. The
            // fourth row is unquoted, with its details in column 2 instead of column 25.
            string csv = Log(LogRow("2026-03-06", "14:03:07.250", "PLAYBACK START: Song A; file=/m/a.mp3; duration=0:03:00"),
                LogRow("2026-03-06", "15:00:00", "PLAYBACK START: Song A, live; file=/M/A.MP3 ; duration=0:03:00"),
                LogRow("2026-03-06", "16:00:00", "Encoder said \"hi\""),
                "2026-03-06,17:00:00,PLAYBACK START: x; file=/m/b.mp3; duration=0:01:00");
            // Times are cut to whole seconds, so 14:03:07.250 becomes 14:03:07, and the unquoted
            // fourth row, which has no column 25, gives no entry.
            var entries = DiagnosticLogFile.ReadEntries(csv);
            Assert.Equal(new[] { "14:03:07", "15:00:00", "16:00:00" }, entries.Select(e => e.Key));
            // The field is kept whole, including the comma inside the title and the space before
            // the semicolon.
            Assert.Equal("PLAYBACK START: Song A, live; file=/M/A.MP3 ; duration=0:03:00", entries[1].Value);
            // Doubled quotes in the CSV field come back as single quotes.
            Assert.Equal("Encoder said \"hi\"", entries[2].Value);

            // Parse(null) gives an empty map for the plays to be merged into.
            var map = LastPlayedLog.Parse(null);
            // ReadPlays also picks up the unquoted fourth row that ReadEntries skipped, and each
            // play is merged in turn.
            foreach (var play in LastPlayedLog.ReadPlays(csv)) LastPlayedLog.Merge(map, play.Key, play.Value);
            string file = LastPlayedLog.Serialize(map);
            // The file has one line per path: date, time, a tab and the path, each line ending in
            // CRLF. The /m/a.mp3 line keeps the spelling of the first play but the 15:00 stamp of
            // the later /M/A.MP3 play, so paths are matched trimmed and without regard to case.
            Assert.Equal("2026-03-06 15:00:00\t/m/a.mp3\r\n2026-03-06 17:00:00\t/m/b.mp3\r\n", file);
            var back = LastPlayedLog.Parse(file);
            // A third spelling of the path still finds the entry after the file is read back.
            Assert.Equal(new DateTime(2026, 3, 6, 15, 0, 0), back["/M/a.mp3"]);
            // The stamp shows as a numeric month/day/year with a 12-hour time, so 15:00 reads
            // 3:00:00 PM.
            Assert.Equal("03/06/2026 3:00:00 PM", LastPlayedLog.DisplayText(back["/m/a.mp3"]));
            // DateTime.MinValue stands for no recorded play and shows as empty text.
            Assert.Equal("", LastPlayedLog.DisplayText(DateTime.MinValue));
        }

        // CSV quoting and line ends; rows and map lines the last-played log must skip; youngest start wins.
        [Fact]
        public void LogCsvAndLastPlayedRules()
        {
            // The input holds a quoted field with a comma, doubled quotes and a bare LF inside the
            // quotes, then a CRLF row end, an empty line and a trailing comma with no final line
            // break. The quoted field keeps its LF, the empty line becomes one empty field, and
            // the trailing comma adds an empty last field.
            var rows = DiagnosticLogFile.ReadRows("a,\"b,\"\"c\"\"\nd\"\r\n\nx,");
            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "a", "b,\"c\"\nd" }, rows[0]);
            Assert.Equal(new[] { "" }, rows[1]);
            Assert.Equal(new[] { "x", "" }, rows[2]);
            // A final line break does not add an empty row after the last one.
            Assert.Single(DiagnosticLogFile.ReadRows("1,2\n"));
            Assert.Empty(DiagnosticLogFile.ReadRows(null));
            // Both rows have only two fields, and with the extra arguments 1 and 2 neither row
            // gives an entry.
            Assert.Empty(DiagnosticLogFile.ReadEntries("Date,Time\r\n2026-03-06,10:00:00\r\n", 1, 2));

            // Only the first line passes. The second lacks duration=, the third writes its date
            // day-first, the fourth has a one-digit hour and the fifth has no time field. So a
            // play start needs a year-first date, a two-digit time, and both file= and duration=
            // parts.
            var plays = LastPlayedLog.ReadPlays(
                "2026-03-06,10:00:00,PLAYBACK START: a; file=/a.mp3; duration=1\n" +
                "2026-03-06,10:00:00,PLAYBACK START: a; file=/b.mp3\n" +
                "06/03/2026,10:00:00,PLAYBACK START: a; file=/c.mp3; duration=1\n" +
                "2026-03-06,9:00:00,PLAYBACK START: a; file=/d.mp3; duration=1\n" +
                "2026-03-06,PLAYBACK START: a; file=/e.mp3; duration=1\n");
            Assert.Equal(new[] { "/a.mp3" }, plays.Select(p => p.Key));

            // Lines with no tab, an empty path or an unreadable date are dropped. The last line
            // names the same file in other letter case with an earlier stamp, yet the single entry
            // keeps the later stamp. So a duplicate keeps the newest time, wherever it sits in the
            // file.
            var map = LastPlayedLog.Parse("2026-03-06 10:00:00\t/a.mp3\r\nno tab\n\t/x.mp3\nbad date\t/y.mp3\n2026-03-05 10:00:00\t/A.mp3\n");
            Assert.Equal(new DateTime(2026, 3, 6, 10, 0, 0), map.Single().Value);
            // A time older than the stored one leaves the entry as it is.
            LastPlayedLog.Merge(map, "/a.mp3", new DateTime(2026, 3, 1));
            // A blank path adds nothing.
            LastPlayedLog.Merge(map, "  ", new DateTime(2026, 3, 9));
            Assert.Equal(new DateTime(2026, 3, 6, 10, 0, 0), map.Single().Value);
            // A newer time under other letter case replaces the stamp in the same single entry.
            LastPlayedLog.Merge(map, "/A.MP3", new DateTime(2026, 3, 7));
            Assert.Equal(new DateTime(2026, 3, 7), map.Single().Value);
        }

        // One day's log CSV, ad plays and encoder totals give the daily summary report.
        [Fact]
        public void DailySummaryReportsTheDay()
        {
            string d = "2026-03-06";
            // The four unscheduled starts add up to 3:30 + 3:30.5 + 4:00 + 4:00 = 900.5 s, shown
            // as 0:15:00 across three files, while the scheduled=True start counts as a scheduled
            // item. The repeated missing-file line for the same path counts once, and the "active
            // at start" page line is not a change. The mic goes on at 07:10, on again at 07:15 and
            // off at 07:20, then on at 23:30 with no off. That is 10 minutes plus 30 minutes to
            // the end of the day: two sessions, 0:40:00.
            string csv = Log(LogRow(d, "06:00:00", "APPLICATION START"), LogRow(d, "06:00:01", "Watchdog started"),
                LogRow(d, "06:01:00", "PLAYBACK START: Song A; title=Song A; file=/m/a.mp3; duration=0:03:30"),
                LogRow(d, "06:05:00", "PLAYBACK START: ID; scheduled=True; file=/m/id.mp3; duration=0:00:10"),
                LogRow(d, "06:10:00", "PLAYBACK START: Song A; title=Song A; file=/m/a.mp3; duration=0:03:30.5"),
                LogRow(d, "06:15:00", "PLAYBACK START: b; file=/m/b.mp3; duration=0:04:00"),
                LogRow(d, "06:15:30", "PLAYBACK START: c; file=/m/c.mp3; duration=0:04:00"),
                LogRow(d, "06:20:00", "SCHEDULED EVENT TRIGGERED: News | page 1"),
                LogRow(d, "06:21:00", "EVENT FILE MISSING: /ev/news.mp3 | try 1"),
                LogRow(d, "06:21:00", "EVENT FILE MISSING: /ev/news.mp3 | try 2"),
                LogRow(d, "06:30:00", "EVENT PAGE: Sports is active at start"),
                LogRow(d, "06:31:00", "EVENT PAGE: Sports"),
                LogRow(d, "07:00:00", "Encoder connection lost"), LogRow(d, "07:00:05", "Encoder reconnected"),
                LogRow(d, "07:10:00", "Microphone live"), LogRow(d, "07:15:00", "Microphone live"), LogRow(d, "07:20:00", "Microphone disconnected"),
                LogRow(d, "07:30:00", "Recording saved: /rec/show.mp3 | 40 MB"),
                LogRow(d, "08:00:00", "BACKUP PLAYLIST ACTIVATED. Drive gone. More"),
                LogRow(d, "23:30:00", "Microphone live"));
            // The play on the following day falls outside the summary's day, which leaves three.
            // Clients are grouped trimmed and without regard to case, so both spellings form one
            // group of two, and the null client is listed as "(no client)" ahead of it. Each play
            // shows its 12-hour time, with "manual" after manual ones.
            var ads = new[] {
                new AdPlayRecord { PlayedAt = new DateTime(2026, 3, 6, 8, 15, 0), Client = "Acme " },
                new AdPlayRecord { PlayedAt = new DateTime(2026, 3, 6, 9, 30, 0), Client = "acme", Manual = true },
                new AdPlayRecord { PlayedAt = new DateTime(2026, 3, 6, 10, 0, 0), Client = null },
                new AdPlayRecord { PlayedAt = new DateTime(2026, 3, 7, 10, 0, 0), Client = "Acme" } };
            // Main lost 36 of 3600 monitored seconds, giving 99.00% uptime. Spare's 299 monitored
            // seconds, as in the reliability test, are too few for an uptime figure, so it shows
            // the dash.
            var encoders = new[] {
                new DailySummaryEncoder { Name = "Main", MonitoredSeconds = 3600, DownSeconds = 36, Drops = 1, ReconnectAttempts = 2, Reconnections = 1 },
                new DailySummaryEncoder { Name = "Spare", MonitoredSeconds = 299 } };
            string text = DailySummary.Build(new DateTime(2026, 3, 6), " WXYZ ", "9.1", DiagnosticLogFile.ReadEntries(csv), ads, encoders, true);
            // More worked lines: the recording path before " | " is cut to its file name, the
            // backup line keeps only its first sentence, and the missing-file line keeps only the
            // path before " | ". One start followed by a watchdog line reports the watchdog
            // running after every start.
            foreach (string line in new[] { "Day: Friday, March 6, 2026", "Station: WXYZ",
                "- Songs played: 4 (3 different files), music time 0:15:00",
                "- Scheduled items played: 1; scheduled events triggered: 1",
                "- Songs played more than once: Song A x2",
                "- Missing event files: 1" + NL + "    06:21:00  /ev/news.mp3" + NL + "- Bad audio files skipped: none",
                "- Event page changes: 1" + NL + "    06:31:00  Sports" + NL,
                "- From the log: 1 connection(s) lost, 1 reconnected, 0 failed connection attempt(s)",
                "- Intentional disconnects (on purpose, not drops or downtime): none",
                "- Main: on air 1h 00m, down 36s, drops 1, reconnect attempts 2, reconnected 1, uptime 99.00%",
                "- Spare: on air 4m 59s, down 0s, drops 0, reconnect attempts 0, reconnected 0, uptime —",
                "- 3 ad play(s), 1 of them added manually (marked \"manual\")" + NL + "  (no client): 1  (10:00 AM)" + NL + "  Acme: 2  (8:15 AM, 9:30 AM manual)",
                "- Recordings saved: 1" + NL + "    07:30:00  show.mp3",
                "- Microphone: 2 time(s) on, 0:40:00 in all",
                "- BrabeRix started 1 time(s)" + NL + "    06:00:00  first start of the day" + NL + "- Watchdog: running after every start",
                "- Backup playlist: 1" + NL + "    08:00:00  BACKUP PLAYLIST ACTIVATED." + NL })
                Assert.Contains(line, text);
            // The file name takes only the date part of the stamp; the 23:00 hour is dropped.
            Assert.Equal("BrabeRix_Summary_2026-03-06.txt", DailySummary.FileName(new DateTime(2026, 3, 6, 23, 0, 0)));

            // With a blank station, null inputs and a false flag, the note appears, the station
            // line and log section are left out, and each count falls back to zero, "none" or
            // "unknown".
            text = DailySummary.Build(new DateTime(2026, 3, 6), " ", "9.1", null, null, null, false);
            Assert.Contains("NOTE: no daily log file was found", text);
            Assert.DoesNotContain("Station:", text);
            Assert.DoesNotContain("From the log", text);
            foreach (string line in new[] { "- Songs played: 0 (0 different files), music time 0:00:00", "- No connection history for this day",
                "- No ad plays.", "- Microphone: 0 time(s) on, 0:00:00 in all", "- Watchdog: unknown" })
                Assert.Contains(line, text);
        }

        // Each start is judged: first, plain, after a close, after a crash, watchdog restart (within 300 s of its stamp).
        [Fact]
        public void DailySummaryStartupsJudgeEachStart()
        {
            // The 07:05 start follows a close at 07:00, so it is a normal start. The 08:00 start
            // has no close before it, so it counts as a crash. At 09:04:30 the restart stamp of
            // 09:00:00 is 270 s earlier, inside the 300 s window, so it counts as a watchdog
            // restart with its reason in lower case. At 10:00:00 the stamp 09:54:59 is 301 s
            // earlier, outside the window, so it counts as a crash. The 06:00 start has no
            // "Watchdog started" before the next start.
            var entries = new[] { E("05:00:00", "Log opened"), E("06:00:00", "APPLICATION START"),
                E("07:00:00", "APPLICATION CLOSE"), E("07:05:00", "APPLICATION START"), E("07:05:01", "Watchdog started"),
                E("08:00:00", "APPLICATION START"), E("08:00:02", "Watchdog started"),
                E("09:04:30", "APPLICATION START"), E("09:04:31", "Last watchdog history: 2026-03-06 09:00:00 | RESTART | Reason=Playback STALL | x"), E("09:04:32", "Watchdog started"),
                E("10:00:00", "APPLICATION START"), E("10:00:01", "Last watchdog history: 2026-03-06 09:54:59 | RESTART | Reason=Hang"), E("10:00:02", "Watchdog started") };
            int unexpected;
            List<string> gaps;
            var lines = DailySummary.Startups(entries, out unexpected, out gaps);
            const string crash = "after BrabeRix closed unexpectedly (crash, power cut or forced close)";
            Assert.Equal(new[] { "06:00:00  start", "07:05:00  normal start (closed at 07:00:00)", "08:00:00  " + crash,
                "09:04:30  watchdog restart (playback stall)", "10:00:00  " + crash }, lines);
            // The two crash starts and the watchdog restart make three unexpected starts; neither
            // the first start nor the start after a close is counted.
            Assert.Equal(3, unexpected);
            Assert.Equal(new[] { "06:00:00 start" }, gaps);
            // The same gap shows in the built summary as a watchdog warning naming that start.
            Assert.Contains("NOT running after 06:00:00 start", DailySummary.Build(DateTime.Today, "", "1", entries, null, null, true));
        }

        // Off-air periods: reason from the line, a Disconnect event up to 5 s before, or the operator; short gaps dropped; open end not totalled.
        [Fact]
        public void DailySummaryOffAirPeriods()
        {
            var entries = new[] { E("10:00:00", "SCHEDULED EVENT TRIGGERED: Night off | Action: Disconnect"),
                E("10:00:04", "All encoders disconnected"), E("10:30:00", "Encoder accepted by server"),
                E("11:00:00", "All encoders disconnected (intentional: Alt+L)"), E("11:00:20", "Encoder accepted by server"),
                E("bad", "All encoders disconnected"),
                E("12:00:00", "All encoders disconnected"), E("12:00:10", "All encoders disconnected (intentional: x)"), E("12:01:00", "Encoder accepted by server"),
                E("13:00:00", "All encoders disconnected (intentional: Alt+L)"), E("13:02:00", "Encoder accepted by server"),
                E("23:00:00", "APPLICATION CLOSE") };
            TimeSpan total;
            var periods = DailySummary.OffAirPeriods(entries, out total);
            Assert.Equal(new[] { "10:00:04–10:30:00  (0:29:56)  intentional: scheduled event Night off",
                "12:00:00–12:01:00  (0:01:00)  intentional: disconnected by the operator",
                "13:00:00–13:02:00  (0:02:00)  intentional: Alt+L", "23:00:00–end of log  intentional: BrabeRix closed" }, periods);
            // Only closed periods are totalled: 29:56 + 1:00 + 2:00 = 32:56.
            Assert.Equal(new TimeSpan(0, 32, 56), total);
        }

        /// <summary>
        /// Builds one hour bucket with monitored, down, drop, attempt and reconnection counts; any
        /// count not given stays zero.
        /// </summary>
        static ReliabilityHour H(int month, int day, int hour, int mon, int down = 0, int drops = 0, int tries = 0, int back = 0)
        { return new ReliabilityHour { Hour = new DateTime(2026, month, day, hour, 0, 0), MonitoredSeconds = mon, DownSeconds = down, Interruptions = drops, ReconnectAttempts = tries, Reconnections = back }; }

        // The connection report: encoder block, figures, daily and problem-hour history, and the newest encoder log lines.
        [Fact]
        public void ConnectionReportDescribesEncoders()
        {
            // The record holds two hours today and two the day before, one hour two days back with
            // 30 down seconds but nothing monitored, and one hour about two months back. At 14:30
            // the last 24 hours take 3600 + 3600 + 1800 = 9000 monitored seconds with 120 down,
            // giving 98.7%. For 7 and 30 days each hour's down seconds are held to its monitored
            // seconds, so the result is 180 over 12600, 98.6%. The downtime sum still shows all
            // 210 s as 3m 30s.
            var record = new EncoderReliabilityRecord { LastConnected = new DateTime(2026, 3, 6, 2, 5, 0), Hours = new List<ReliabilityHour> {
                H(3, 6, 13, 3600), H(3, 6, 2, 3600, 120, 1, 3, 1), H(3, 5, 20, 1800), H(3, 5, 2, 3600, 60, 1, 1, 1), H(3, 4, 10, 0, 30), H(1, 1, 2, 3600, 100, 1) } };
            // Port 8000, MP3 and 128 kbps appear in the expected server line although the test
            // sets none of them.
            var settings = new EncoderSettings { Name = "Main Stream", Type = "SHOUTcast v1", Host = "127.0.0.1", AutoReconnect = false };
            // Only the first, fourth and fifth lines are encoder lines; the microphone and
            // playback lines are filtered out.
            var log = new[] { "Encoder 1 connected", "Microphone encoder mute", "Playback started", "GO LIVE pressed", "All encoders disconnected (intentional: x)" };
            string text = ConnectionReport.Build("  ", "9.1", new DateTime(2026, 3, 6, 14, 30, 0),
                new[] { new ConnectionReportEncoder { Status = "Connected", ConnectedFor = "2h 25m", Settings = settings, Record = record } }, log, 2);
            string flat = Flat(text);
            // The blank station shows "(not set)", and the day with nothing monitored gets no
            // daily row. The problem-hour list holds the three active hours within 30 days, oldest
            // first, and counts 02:00 twice. A limit of 2 keeps the two newest of the three
            // encoder lines.
            foreach (string line in new[] { "Station: (not set)", "Encoders: 1", "ENCODER: Main Stream",
                "Server: SHOUTcast v1 · 127.0.0.1:8000 · MP3 128 kbps" + NL, "Switched on for GO LIVE: yes · Automatic reconnection: no",
                "Status now: Connected (connected for 2h 25m)", "Last connected: Fri 2026-03-06 02:05:00 · Last automatic reconnect: never",
                "Drops today: 1", "Downtime today / 7 days / 30 days: 2m 00s / 3m 30s / 3m 30s", "Uptime 24 h / 7 days / 30 days: 98.7% / 98.6% / 98.6%",
                "2026-03-06 | Fri | 2h 00m | 2m 00s | 1 | 3 | 1 | 98.3%" + NL + "2026-03-05 | Thu | 1h 30m | 1m 00s | 1 | 1 | 1 | 98.9%" + NL + NL,
                "OR RECONNECT ATTEMPT (oldest first): 3", "Wed 2026-03-04 10:00 | 0s | 30s | 0 | 0 | 0" + NL + "Thu 2026-03-05 02:00 | 1h 00m | 1m 00s | 1 | 1 | 1" + NL + "Fri 2026-03-06 02:00 | 1h 00m | 2m 00s | 1 | 3 | 1",
                "(all 30 days): 02:00 x2, 10:00 x1",
                "(oldest first, up to 2): 2" + NL + "GO LIVE pressed" + NL + "All encoders disconnected (intentional: x)" + NL })
                Assert.Contains(line, flat);

            // A saved name on the record replaces the settings name in the encoder heading.
            record.Name = "Saved Name";
            // With this server type the expected server line gains the mount/stream ID /live part.
            settings.Type = "Icecast";
            // A limit of 0 lists all three encoder lines, and the Off status gets no connected-for
            // part.
            text = ConnectionReport.Build("WXYZ", "9.1", new DateTime(2026, 3, 6, 14, 30, 0),
                new[] { new ConnectionReportEncoder { Status = "Off", ConnectedFor = "—", Settings = settings, Record = record } }, log, 0);
            foreach (string line in new[] { "Station: WXYZ", "ENCODER: Saved Name", "127.0.0.1:8000 · mount/stream ID /live · MP3", "Status now: Off" + NL, "(oldest first, up to 0): 3" })
                Assert.Contains(line, text);
            // The overload without a limit accepts null encoders and null log lines.
            Assert.Contains("Encoders: 0", ConnectionReport.Build("", "1", DateTime.Now, null, null));
        }

        /// <summary>
        /// Lines about an encoder connection, a "Connected to" host or a scheduler disconnect are
        /// kept; microphone-encoder, mute, playback and blank lines are not.
        /// </summary>
        [Theory]
        [InlineData("Encoder 2 connection lost", true), InlineData("Connected to 127.0.0.1", true), InlineData("Scheduler action: Disconnect", true)]
        [InlineData("Microphone encoder", false), InlineData("Encoder MUTE", false), InlineData("Playback start", false), InlineData(" ", false)]
        public void ConnectionReportKeepsEncoderLines(string line, bool kept) { Assert.Equal(kept, ConnectionReport.IsEncoderLogLine(line)); }

        // Hour buckets (truncated, reused, kept in order), pruning, uptime and the reliability file round trip.
        [Fact]
        public void EncoderReliabilityBucketsPruneAndFile()
        {
            var record = new EncoderReliabilityRecord { EncoderId = "e1", Name = "Main" };
            var now = new DateTime(2026, 3, 6, 14, 37, 12);
            // The bucket hour is the time cut to the hour, so 14:37:12 maps to 14:00, and 14:59:12
            // returns the same object.
            var h14 = EncoderReliabilityMath.HourFor(record, now);
            Assert.Equal(new DateTime(2026, 3, 6, 14, 0, 0), h14.Hour);
            Assert.Same(h14, EncoderReliabilityMath.HourFor(record, now.AddMinutes(22)));
            var h9 = EncoderReliabilityMath.HourFor(record, new DateTime(2026, 3, 6, 9, 10, 0));
            Assert.Same(h9, EncoderReliabilityMath.HourFor(record, new DateTime(2026, 3, 6, 9, 59, 0)));
            // The two buckets from the earlier month are added last yet end up first, so buckets
            // stay in time order whatever the call order. The expected list shows today's buckets
            // by hour and the others by day.
            EncoderReliabilityMath.HourFor(record, new DateTime(2026, 2, 3, 0, 30, 0));
            EncoderReliabilityMath.HourFor(record, new DateTime(2026, 2, 2, 23, 59, 0));
            Assert.Equal(new[] { 2, 3, 9, 14 }, record.Hours.Select(h => h.Hour.Day == 6 ? h.Hour.Hour : h.Hour.Day));
            // Pruning drops the 23:00 bucket of the earlier day but keeps the 00:00 bucket of the
            // next day, so the kept range begins between them, about 31 days before now.
            EncoderReliabilityMath.Prune(record, now);
            Assert.Equal(new[] { 3, 6, 6 }, record.Hours.Select(h => h.Hour.Day));

            // 299 monitored seconds give no figure, only null.
            Assert.Null(EncoderReliabilityMath.UptimePercent(new[] { H(3, 6, 1, 299) }));
            // 36 down over 3600 monitored seconds gives 1 - 36/3600 = 99.0.
            Assert.Equal(99.0, EncoderReliabilityMath.UptimePercent(new[] { H(3, 6, 1, 1800, 36), H(3, 6, 2, 1800) }));
            // Down seconds are held to each hour's monitored seconds, so 900 counts as 300, and
            // 300 down over 600 gives 50.0 rather than a negative figure.
            Assert.Equal(50.0, EncoderReliabilityMath.UptimePercent(new[] { H(3, 6, 1, 300, 900), H(3, 6, 2, 300) }));

            // After pruning, the 14:00 bucket is the third of three, and it is given known figures
            // to check after the round trip.
            h14.MonitoredSeconds = 3600; h14.DownSeconds = 7; h14.Interruptions = 2;
            record.LastConnected = now;
            var store = new EncoderReliabilityStore { Encoders = { record } };
            string xml = EncoderReliabilityFile.Serialize(store);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            var back = EncoderReliabilityFile.Deserialize(xml).Encoders.Single();
            Assert.Equal(new object[] { "e1", "Main", now, 3 }, new object[] { back.EncoderId, back.Name, back.LastConnected, back.Hours.Count });
            Assert.Equal(new[] { 3600, 7, 2 }, new[] { back.Hours[2].MonitoredSeconds, back.Hours[2].DownSeconds, back.Hours[2].Interruptions });
            // Reading null text throws InvalidOperationException instead of returning an empty
            // store.
            Assert.Throws<InvalidOperationException>(() => EncoderReliabilityFile.Deserialize(null));
        }

        /// <summary>
        /// From 99 up two decimals are shown, and 99.995 rounds to "100%". Below 99 one decimal is
        /// shown, so 98.96 reads 99.0%, and null shows the dash.
        /// </summary>
        [Theory]
        [InlineData(null, "—"), InlineData(99.995, "100%"), InlineData(99.994, "99.99%"), InlineData(99.0, "99.00%"), InlineData(98.96, "99.0%"), InlineData(50.0, "50.0%")]
        public void EncoderPercentText(double? percent, string expected) { Assert.Equal(expected, EncoderReliabilityMath.PercentText(percent)); }

        /// <summary>
        /// Negative counts clamp to 0s. Each size shows two units: 65 s is 1m 05s, 3700 s is 1h 01m
        /// with its 40 s dropped, and 90061 s is 1d 1h.
        /// </summary>
        [Theory]
        [InlineData(-5, "0s"), InlineData(59, "59s"), InlineData(65, "1m 05s"), InlineData(3700, "1h 01m"), InlineData(90061, "1d 1h")]
        public void EncoderDurationText(long seconds, string expected) { Assert.Equal(expected, EncoderReliabilityMath.Duration(seconds)); }

        /// <summary>
        /// The key is the artist in lower case, so differently cased names group together; the
        /// length defaults to 200 s.
        /// </summary>
        static ArtistSeparation.Item Song(string artist, double seconds = 200) { return new ArtistSeparation.Item { Key = artist.ToLowerInvariant(), Artist = artist, Seconds = seconds }; }

        // A feasible list comes back with every artist a full separation apart, fixed items in place.
        [Fact]
        public void ArtistSeparationPlansFullSpacing()
        {
            // The fixed 30-second item must keep index 2 while six 200-second songs, two per
            // artist, are arranged around it with a separation of 600 s.
            var id = new ArtistSeparation.Item { Fixed = true, Seconds = 30, Key = "id" };
            var items = new List<ArtistSeparation.Item> { Song("A"), Song("A"), id, Song("B"), Song("B"), Song("C"), Song("C") };
            var r = ArtistSeparation.Plan(items, 600, null, new Random(1));
            Assert.Equal(0, r.Breaks);
            Assert.Same(id, r.Order[2]);
            Assert.True(r.Order.Count == items.Count && items.All(r.Order.Contains));
            Assert.True(ArtistSeparation.ShortestGap(r.Order) >= 584);
            Assert.Empty(r.Spread);
            // Names maps each key back to the artist's own spelling.
            Assert.Equal("A", r.Names["a"]);

            // A played 400 s before the list may not open it.
            items.Remove(id);
            // A negative value is seconds before the list starts, so A last began 400 s before it.
            var last = new Dictionary<string, double> { { "a", -400 } };
            r = ArtistSeparation.Plan(items, 600, last, new Random(2));
            Assert.Equal(0, r.Breaks);
            Assert.NotEqual("a", r.Order[0].Key);
            // Measured against that earlier play, the closest pair is exactly 600 s; an opening A
            // would give only 400.
            Assert.Equal(600, ArtistSeparation.ShortestGap(r.Order, last));
        }

        // Too many records of one artist are spread as far as they go (Spread); a recent play forces a counted break.
        [Fact]
        public void ArtistSeparationSpreadsAndBreaks()
        {
            // Three A songs and one B cannot be kept 600 s apart. The best order puts the A songs
            // 200 s apart at the closest, and Spread reports that 200 without counting a break.
            var r = ArtistSeparation.Plan(new[] { Song("A"), Song("A"), Song("A"), Song("B") }, 600, null, new Random(3));
            Assert.Equal(0, r.Breaks);
            Assert.Equal("a=200", string.Join(",", r.Spread.Select(x => x.Key + "=" + x.Value)));

            // A began 10 s before the list, and both songs are A, so an A must open the list. One
            // break is counted for A, and the 10 s gap goes into Spread.
            r = ArtistSeparation.Plan(new[] { Song("A"), Song("A") }, 600, new Dictionary<string, double> { { "a", -10 } }, new Random(4));
            Assert.Equal(1, r.Breaks);
            Assert.Equal(new[] { "A" }, r.BrokenArtists);
            Assert.Equal(10, r.Spread["a"]);
        }

        [Fact]
        public void ArtistShortestGapCountsFixedAndUnknownLengths()
        {
            var fixedItem = new ArtistSeparation.Item { Fixed = true, Key = "a", Seconds = 60 };
            // A fixed item does not count as an artist repeat, and an item with no key counts for
            // nothing, so with no repeated artist the gap is double.MaxValue.
            Assert.Equal(double.MaxValue, ArtistSeparation.ShortestGap(new[] { Song("A"), fixedItem, Song("B"), new ArtistSeparation.Item() }));
            // Gaps run start to start. The zero-length A counts as 210 s, so the second A starts
            // at 210 + 60 + 200 = 470 s, and the fixed item keyed "a" only adds its 60 s.
            Assert.Equal(470, ArtistSeparation.ShortestGap(new[] { Song("A", 0), fixedItem, Song("B"), Song("A") }));
            // B runs from 0 to 200, so A starts at 200, 50 s after its previous start at 150 on
            // the same time axis.
            Assert.Equal(50, ArtistSeparation.ShortestGap(new[] { Song("B"), Song("A") }, new Dictionary<string, double> { { "a", 150 } }));
        }

        // The header logo fits its box (never above 3x), loses only the white reachable from its edge, and the header order parses and moves.
        [Theory]
        [InlineData(600, 100, 150, 25), InlineData(100, 200, 25, 50), InlineData(10, 10, 30, 30), InlineData(1000, 1, 150, 1), InlineData(0, 10, 0, 0)]
        public void HeaderLogoFitSize(int w, int h, int fw, int fh) { Assert.Equal(new Size(fw, fh), HeaderLogoMath.FitSize(w, h, HeaderLogoMath.MaxWidth, HeaderLogoMath.MaxHeight)); }

        [Fact]
        public void HeaderLogoRemovesEdgeWhiteOnly()
        {
            // Makes a 9 x 9 white bitmap with a black square outline from 2 to 6 on both axes: the
            // white outside the outline connects to the edge, and the white inside does not.
            using (var b = new Bitmap(9, 9, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < 9; y++) for (int x = 0; x < 9; x++)
                    b.SetPixel(x, y, x >= 2 && x <= 6 && y >= 2 && y <= 6 && (x == 2 || x == 6 || y == 2 || y == 6) ? Color.Black : Color.White);
                // One outline pixel is set to light gray to check how a near-white pixel next to
                // removed white is treated.
                b.SetPixel(2, 4, Color.FromArgb(212, 212, 212));
                HeaderLogoMath.RemoveEdgeWhite(b);
                // The outside corner becomes fully transparent, the enclosed center keeps its
                // opaque white, and the black outline is unchanged.
                Assert.Equal(0, b.GetPixel(0, 0).A);
                Assert.Equal(Color.White.ToArgb(), b.GetPixel(4, 4).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), b.GetPixel(6, 6).ToArgb());
                var edge = b.GetPixel(2, 4);
                // The gray 212 pixel stays partly opaque at alpha 129, with its red lowered to
                // about 170.
                Assert.Equal(129, edge.A);
                Assert.InRange(edge.R, 169, 170);
            }
            using (var src = new Bitmap(300, 100))
            {
                using (var g = Graphics.FromImage(src)) { g.Clear(Color.White); g.FillRectangle(Brushes.Navy, 100, 20, 100, 60); }
                // A navy block in the middle of a white 300 x 100 image halves exactly into the
                // 150 x 50 box. The white around the block becomes transparent, and the block's
                // center stays opaque.
                using (var logo = HeaderLogoMath.Process(src, 150, 50, true))
                {
                    Assert.Equal(new Size(150, 50), logo.Size);
                    Assert.Equal(0, logo.GetPixel(2, 2).A);
                    Assert.Equal(255, logo.GetPixel(75, 25).A);
                }
            }
        }

        [Fact]
        public void HeaderPanelOrderParsesAndMoves()
        {
            // Names match without regard to case and split on semicolons, commas and spaces. Empty
            // parts, repeats and unknown names are dropped, and missing names are appended in
            // their default order.
            var order = HeaderPanelOrder.Parse("Clock; live,,CLOCK bogus nav");
            Assert.Equal(new[] { "clock", "live", "nav", "brand", "weather", "status" }, order);
            Assert.Equal(HeaderPanelOrder.Default, HeaderPanelOrder.Parse(null));
            // Steps past either end clamp, so live moved by -3 lands first and clock moved by 99
            // lands last.
            Assert.Equal(new[] { "live", "clock", "nav", "brand", "weather", "status" }, HeaderPanelOrder.Move(order, "live", -3));
            Assert.Equal(new[] { "live", "nav", "brand", "weather", "status", "clock" }, HeaderPanelOrder.Move(order, "clock", 99));
            // A known key gets its display name; an unknown key comes back as given.
            Assert.Equal("GO LIVE button", HeaderPanelOrder.Name("live"));
            Assert.Equal("odd", HeaderPanelOrder.Name("odd"));
        }

        // The weather popup opens below its source, flips above at the screen bottom, and hides for blank text.
        [Fact]
        public void WeatherHoverWindowPlacesAndHides()
        {
            // The form sits at (10, 10) with an 80 x 20 label at (20, 20), and the popup is placed
            // against the label's screen rectangle.
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(10, 10), ClientSize = new Size(300, 100) })
            using (var pop = new WeatherHoverWindow())
            {
                var source = new Label { Bounds = new Rectangle(20, 20, 80, 20) };
                form.Controls.Add(source);
                form.Show();
                pop.ShowFor(source, "Sunny, 20°");
                Rectangle s = source.RectangleToScreen(source.ClientRectangle);
                Assert.True(pop.Visible);
                // The popup sits at the label's left edge, 4 px below it, at 360 x 105.
                Assert.Equal(new Rectangle(s.Left, s.Bottom + 4, 360, 105), pop.Bounds);
                pop.ShowFor(source, " ");
                Assert.False(pop.Visible);
                // With the form 80 px above the working area's bottom, there is no room for 105 px
                // below the label.
                form.Location = new Point(10, Screen.FromControl(form).WorkingArea.Bottom - 80);
                pop.ShowFor(source, "Rain");
                s = source.RectangleToScreen(source.ClientRectangle);
                // The popup flips above the label, keeping the same 4 px spacing.
                Assert.Equal(s.Top - 105 - 4, pop.Top);
                pop.ShowFor(null, "Rain");
                Assert.False(pop.Visible);
            }
        }

        // Settings reset puts back every preference and nothing else; group colors lift or ground with the panel.
        [Fact]
        public void SettingsResetAndLook()
        {
            // Station name and encoder host are not preferences and must survive the reset. Theme,
            // repeat, mic bed level, accent and hidden columns are preferences.
            var p = new AppProfile { ThemeName = "True Black", Repeat = true, MicBedVolumePercent = 80, Accent = "#000000", StationName = "WXYZ" };
            p.PlaylistHiddenColumns.Add("LENGTH");
            p.Encoder.Host = "example.org";
            // Apply returns a count the test expects to equal PreferenceFields.Length.
            Assert.Equal(SettingsReset.PreferenceFields.Length, SettingsReset.Apply(p));
            Assert.Equal(new object[] { "BrabeRix Studio", false, 25, "#F59E0B", 0, "WXYZ", "example.org" },
                new object[] { p.ThemeName, p.Repeat, p.MicBedVolumePercent, p.Accent, p.PlaylistHiddenColumns.Count, p.StationName, p.Encoder.Host });
            // A null profile resets nothing and returns 0.
            Assert.Equal(0, SettingsReset.Apply(null));

            Color onAir = SettingsLook.GroupBase("ON AIR");
            // On a dark panel the group color is lifted to a lighter shade; on white it is
            // grounded to a darker one.
            Assert.Equal(Color.FromArgb(226, 110, 111).ToArgb(), SettingsLook.ForPanel(onAir, Color.FromArgb(30, 30, 30)).ToArgb());
            Assert.Equal(Color.FromArgb(188, 42, 43).ToArgb(), SettingsLook.ForPanel(onAir, Color.White).ToArgb());
            // Group lookup matches case, so "on air" is not the "ON AIR" group and gets neutral
            // gray 128.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), SettingsLook.GroupBase("on air").ToArgb());
        }

        [Fact]
        public void ThemeChoicesAccentsAndRetiredThemes()
        {
            Color c;
            // Accent names are trimmed before lookup.
            Assert.True(ThemeChoices.TryAccent(" Blue ", out c));
            Assert.Equal(Color.FromArgb(59, 130, 246).ToArgb(), c.ToArgb());
            // An unknown accent returns false and sets Color.Empty.
            Assert.False(ThemeChoices.TryAccent("pink", out c));
            Assert.Equal(Color.Empty, c);
            Assert.True(ThemeChoices.Accents.All(a => ThemeChoices.TryAccent(a, out c)));
            string theme, accent;
            // Each retired theme name maps to a current theme plus either no accent or a known
            // accent.
            foreach (string old in new[] { "Midnight", "Ocean Blue", "Studio Green", "Red Alert", "Purple Night", "Broadcast Yellow", "Broadcast Orange", "Electric Cyan", "Burgundy", "Bronze" })
            {
                Assert.True(ThemeChoices.Retired(old, out theme, out accent));
                Assert.Contains(theme, ThemeChoices.All);
                Assert.True(accent == "" || ThemeChoices.Accents.Contains(accent), old);
            }
            ThemeChoices.Retired("Broadcast Yellow", out theme, out accent);
            // This retired name maps to the same theme the settings reset restores, plus the
            // Orange accent.
            Assert.Equal("BrabeRix Studio/Orange", theme + "/" + accent);
            // A current name is not retired: false comes back, the name passes through as the
            // theme, and the accent is empty.
            Assert.False(ThemeChoices.Retired("Deep Navy", out theme, out accent));
            Assert.Equal("Deep Navy/", theme + "/" + accent);
        }

        // The show-notes printer prefill: remembered, then a real default, then the first real printer.
        [Fact]
        public void ShowNotesPrinterAndOrder()
        {
            var installed = new[] { "Microsoft Print to PDF", "Office Laser", "Fax" };
            // A remembered printer, matched without regard to case, wins and comes back in its
            // installed spelling.
            Assert.Equal("Office Laser", ShowNotesPrinting.PickPrinter(installed, "office laser", "Fax"));
            // The remembered name wins even when it is the PDF printer.
            Assert.Equal("Microsoft Print to PDF", ShowNotesPrinting.PickPrinter(installed, "microsoft print to pdf", "Office Laser"));
            // With the remembered printer gone, the office printer is chosen over the fax default.
            Assert.Equal("Office Laser", ShowNotesPrinting.PickPrinter(installed, "Gone", "fax"));
            // When the only other printer is the PDF printer, the fax default is taken in its
            // installed spelling.
            Assert.Equal("Fax", ShowNotesPrinting.PickPrinter(new[] { "Microsoft Print to PDF", "Fax" }, "", "FAX"));
            // With no remembered name and a missing default, the first installed printer comes
            // back.
            Assert.Equal("Microsoft Print to PDF", ShowNotesPrinting.PickPrinter(new[] { "Microsoft Print to PDF", "Fax" }, null, "Gone"));
            Assert.Equal("", ShowNotesPrinting.PickPrinter(null, "Fax", "Fax"));
            // A null name is not a file printer.
            Assert.True(ShowNotesPrinting.IsFilePrinter("Send To OneNote 2016"));
            Assert.False(ShowNotesPrinting.IsFilePrinter(null));

            var notes = new List<string> { "a", "b", "c" };
            // The third argument is a step: item 0 moved by 2 lands at 2, and the new index comes
            // back.
            Assert.Equal(2, ShowNotesOrder.Move(notes, 0, 2));
            Assert.Equal(new[] { "b", "c", "a" }, notes);
            // Item 2 moved by 1 would pass the end, so nothing moves and 2 comes back.
            Assert.Equal(2, ShowNotesOrder.Move(notes, 2, 1));
            // An index outside the list comes back unchanged, and the list is untouched.
            Assert.Equal(5, ShowNotesOrder.Move(notes, 5, -1));
            Assert.Equal(new[] { "b", "c", "a" }, notes);
        }

        // Small rules: timer freeze/thaw, mic bed level, hotkey labels, column widths.
        [Fact]
        public void TimerFreezeHotkeyAndColumnWidths()
        {
            var started = new DateTime(2026, 3, 6, 10, 0, 0);
            // Elapsed 90.9 s counts as 90, which leaves 210 of 300.
            Assert.Equal(210, TimerFreezeMath.Remaining(300, started, started.AddSeconds(90.9)));
            // After 6 minutes the count runs on below zero, to -60.
            Assert.Equal(-60, TimerFreezeMath.Remaining(300, started, started.AddMinutes(6)));
            var now = started.AddHours(1);
            // ResumeStart backdates the start so that the frozen 120 s remain at the moment of
            // resuming.
            Assert.Equal(120, TimerFreezeMath.Remaining(300, TimerFreezeMath.ResumeStart(300, 120, now), now));

            // Both forms upper-case the key letter; Upper writes the modifiers in capitals, Mixed
            // with a leading capital.
            Assert.Equal("CTRL+SHIFT+H", HotkeyLabel.Upper('h', true));
            Assert.Equal("Alt+H", HotkeyLabel.Mixed('h', false));

            // Names match without regard to case, so title=130 replaces Title=120 under the first
            // spelling. A name may itself contain "=", as in A=B. Empty names, zero or non-numeric
            // widths, entries without "=", and null are dropped.
            var widths = ColumnPrefs.ReadWidths(new[] { "Title=120", "title=130", "A=B=50", "=40", "Len=0", "Bad=x", "NoSep", null });
            Assert.Equal(new[] { "A=B=50", "Title=130" }, ColumnPrefs.WriteWidths(widths));
            // The widest value 95 plus 12 padding is 107, held to the maximum of 100.
            Assert.Equal(100, ColumnPrefs.FitWidth(new[] { 40, 95 }, 12, 30, 100));
            // With no values the minimum is used.
            Assert.Equal(30, ColumnPrefs.FitWidth(null, 12, 30, 100));
            // When the minimum 50 exceeds the maximum 40, the minimum wins.
            Assert.Equal(50, ColumnPrefs.FitWidth(new[] { 45 }, 0, 50, 40));
        }

        /// <summary>
        /// Live without a bed ducks 0.8 by 25% to 0.6, and not live leaves 0.8. Live with a bed
        /// uses the bed's 50% instead, giving 0.4. A 150% duck silences the cart, a negative master
        /// gives 0, and a 150% bed level leaves 0.5 unchanged.
        /// </summary>
        [Theory]
        [InlineData(0.8f, 25, true, false, 50, 0.6f), InlineData(0.8f, 25, false, false, 50, 0.8f), InlineData(0.8f, 25, true, true, 50, 0.4f)]
        [InlineData(1.5f, 150, true, false, 0, 0f), InlineData(-1f, 25, false, false, 0, 0f), InlineData(0.5f, 0, true, true, 150, 0.5f)]
        public void MicBedLevel(float master, int duck, bool live, bool bed, int bedPct, float expected)
        { Assert.Equal(expected, MicBedMath.CartLevel(master, duck, live, bed, bedPct), 4); }
    }
}
