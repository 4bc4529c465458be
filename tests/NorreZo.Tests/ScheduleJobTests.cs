/*
 * Checks the scheduling, playlist-recovery and recording helpers through xUnit facts. Small
 * builders (W, P, E, T, Mp3, Frames) make windows, pages, events, tracks and real MP3 files, so
 * each fact can compare compact arrays of text or numbers. Most facts call static helpers
 * directly. ScheduleGridAndDuplicates drives a MainForm after TestHome.Fresh, and the segment-join
 * facts write files into a directory from TestHome.Temp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

namespace NorreZo.Tests
{
    public class ScheduleJobTests
    {
        /// <summary>
        /// Every page window and the rundown day are placed relative to this Sunday. The first fact
        /// asserts its weekday, because the weekly windows repeat by weekday.
        /// </summary>
        static readonly DateTime Sun = new DateTime(2025, 12, 21); // a Sunday
        /// <summary>
        /// The end is the start plus the given hours, so a negative length gives an end before the
        /// start. The facts expect such reversed windows to be neither active nor overlapping.
        /// </summary>
        static EventPageWindow W(DateTime s, double hours, bool weekly = false) { return new EventPageWindow { Start = s, End = s.AddHours(hours), RepeatWeekly = weekly }; }
        /// <summary>
        /// Copies the params array into the page's Windows list.
        /// </summary>
        static EventPage P(string name, params EventPageWindow[] w) { return new EventPage { Name = name, Windows = w.ToList() }; }
        // Gospel: every Sunday 6-9 AM from Dec 7; Special: this Sunday 7 AM to noon.
        static List<EventPage> Pages()
        {
            // Regular is ManualOn with no windows, yet ActivePageAt still answers "" when no
            // window applies. Gospel starts two weeks before Sun and repeats weekly, so it also
            // covers the Sunday before. Special has a 7-to-12 window and a reversed window from 12
            // back to 11.
            return new List<EventPage> { new EventPage { Name = "Regular", ManualOn = true }, P("Gospel", W(Sun.AddDays(-14).AddHours(6), 3, true)),
                P("Special", W(Sun.AddHours(7), 5), W(Sun.AddHours(12), -1)) };
        }

        // Active page at a time, boundaries, next change and segments.
        [Fact]
        public void EventPagesActivePageAndChanges()
        {
            // A fresh list is built because this fact later adds a Storm page to it.
            var pages = Pages();
            Assert.Equal(DayOfWeek.Sunday, Sun.DayOfWeek);
            // 6.5 falls in Gospel. 7.5 and 11.99 give Special, which wins over Gospel while both
            // apply. 12 is Special's end and is exclusive, so "". Minus a week plus 8.99 is the
            // Sunday before, still in Gospel, while minus a week plus 9 is Gospel's end. Minus
            // three weeks plus 7 comes before Gospel's first week.
            string[] at = new[] { 6.5, 7.5, 11.99, 12, -7 * 24 + 8.99, -7 * 24 + 9, -21 * 24 + 7 }.Select(h => EventPagePlanner.ActivePageAt(pages, Sun.AddHours(h))).ToArray();
            Assert.Equal(new[] { "Gospel", "Special", "Special", "", "Gospel", "", "" }, at);
            // Between 6 and 12 the start itself is left out and the end is included. Gospel's end
            // at 9 is listed even though Special stays active across it.
            Assert.Equal(new[] { 7, 9, 12.0 }, EventPagePlanner.Boundaries(pages, Sun.AddHours(6), Sun.AddHours(12)).Select(b => (b - Sun).TotalHours));
            string next;
            // From 5 AM the first change is Gospel starting at 6.
            Assert.Equal(Sun.AddHours(6), EventPagePlanner.NextChange(pages, Sun.AddHours(5), out next));
            Assert.Equal("Gospel", next);
            Assert.Equal(Sun.AddHours(12), EventPagePlanner.NextChange(pages, Sun.AddHours(7.5), out next)); // Gospel's end at 9 changes nothing
            Assert.Equal("", next);
            // Skip(2) leaves only Special, which has no boundary after 13, so the answer is
            // DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, EventPagePlanner.NextChange(pages.Skip(2).ToList(), Sun.AddHours(13), out next));
            // The day opens with a "" segment at 0. The boundary at 9 makes no segment because the
            // active page stays Special.
            var segs = EventPagePlanner.Segments(pages, Sun, Sun.AddDays(1));
            Assert.Equal(new[] { "0 ", "6 Gospel", "7 Special", "12 " }, segs.Select(s => (s.Key - Sun).TotalHours + " " + s.Value));

            pages.Add(new EventPage { Name = "Storm", ManualOn = true });
            // A ManualOn page added after the scheduled ones wins at 8 over Special's window.
            Assert.Equal("Storm", EventPagePlanner.ActivePageAt(pages, Sun.AddHours(8)));
            // A weekly window across midnight covers the early hours of each later week.
            var late = new List<EventPage> { P("Late", W(Sun.AddHours(-2), 4, true)) };
            // The Late window runs from Saturday 22:00 to Sunday 2:00. Two weeks later, 1 AM on
            // Sunday is inside it and 2 AM is its exclusive end.
            Assert.Equal("Late", EventPagePlanner.ActivePageAt(late, Sun.AddDays(14).AddHours(1)));
            Assert.Equal("", EventPagePlanner.ActivePageAt(late, Sun.AddDays(14).AddHours(2)));
        }

        // Overlaps with other pages (never the page itself), and window text.
        [Fact]
        public void EventPageOverlapsAndDescribe()
        {
            var pages = Pages();
            // A weekly window next Sunday from 7 to 8 meets Gospel's repeat but not Special, which
            // happens only on Sun. Each result is the page name followed by Describe's text in
            // parentheses.
            Assert.Equal(new[] { "Gospel (every Sunday 6:00:00 AM to 9:00:00 AM)" }, EventPagePlanner.Overlaps(pages, "News", W(Sun.AddDays(7).AddHours(7), 1, true)));
            // This one-off window runs from Saturday 23:00 to Sunday 7:30. It meets Gospel (6 to
            // 9) and Special (7 to 12), listed in page order.
            Assert.Equal(new[] { "Gospel (every Sunday 6:00:00 AM to 9:00:00 AM)", "Special (Sun 12/21/2025 7:00:00 AM to 12:00:00 PM)" },
                EventPagePlanner.Overlaps(pages, "News", W(Sun.AddHours(-1), 8.5)));
            // A weekly window that began on Saturday night reaches into Gospel's Sunday morning.
            Assert.Single(EventPagePlanner.Overlaps(pages, "News", W(Sun.AddDays(-22).AddHours(23), 7.5, true)));
            // A weekly window begun two years earlier still meets a one-off window.
            Assert.Equal("Special", EventPagePlanner.Overlaps(pages, "News", W(Sun.AddDays(-7 * 105).AddHours(11), 2, true)).Single().Split(' ')[0]);
            // " gospel" matches Gospel once trimmed, regardless of case, so the page's own windows
            // are skipped. Next Sunday has no Special window.
            Assert.Empty(EventPagePlanner.Overlaps(pages, " gospel", W(Sun.AddDays(7).AddHours(6), 3)));
            // A Saturday 6-to-9 weekly window never meets a Sunday window.
            Assert.Empty(EventPagePlanner.Overlaps(pages, "News", W(Sun.AddDays(-1).AddHours(6), 3, true)));
            // Starting exactly at Special's end counts as touching, not overlapping.
            Assert.Empty(EventPagePlanner.Overlaps(pages, "News", W(Sun.AddHours(12), 2)));
            // Reversed from 9 to 8, this window overlaps nothing, even though 8 to 9 lies inside
            // both Gospel and Special.
            Assert.Empty(EventPagePlanner.Overlaps(pages, "News", W(Sun.AddHours(9), -1)));
            // A one-off window shows the weekday and date at both ends.
            Assert.Equal("Sun 12/21/2025 10:00:00 PM to Mon 12/22/2025 2:00:00 AM", EventPagePlanner.Describe(W(Sun.AddHours(22), 4)));
            // A weekly window names the end's weekday when it crosses midnight. The Gospel text
            // earlier shows that a same-day end carries no weekday.
            Assert.Equal("every Sunday 10:00:00 PM to Monday 2:00:00 AM", EventPagePlanner.Describe(W(Sun.AddHours(22), 4, true)));
        }

        // Countdown text rounds up and shows days; page names follow the dialog's rules.
        [Fact]
        public void EventPageCountdownAndNames()
        {
            // A negative span clamps to zero, and 0.2 s rounds up to one second. 8047 s is 2 h 14
            // min 7 s. 86399.5 s rounds up to a whole day, shown as "1d". The last span is three
            // days plus 15000 s, which is 4 h 10 min.
            Assert.Equal(new[] { "0:00:00", "0:00:01", "2:14:07", "1d 0:00:00", "3d 4:10:00" },
                new[] { -5, 0.2, 8047, 86399.5, 3 * 86400 + 15000 }.Select(s => EventPagePlanner.CountdownText(TimeSpan.FromSeconds(s))));
            var pages = Pages();
            string problem;
            // A blank name returns null, with the reason in problem.
            Assert.Null(EventPagePlanner.ValidName("  ", pages, null, out problem));
            Assert.Equal("Type a name for the page.", problem);
            // Trimmed and compared regardless of case, this name hits the everyday page and is
            // refused.
            Assert.Null(EventPagePlanner.ValidName(" regular ", pages, null, out problem));
            Assert.Contains("everyday page", problem);
            // The duplicate message quotes the name as typed.
            Assert.Null(EventPagePlanner.ValidName("gospel", pages, null, out problem));
            Assert.Equal("There is already a page named \"gospel\".", problem);
            // When pages[1], Gospel, is being renamed, its own name in new casing is accepted,
            // trimmed with the casing kept, and problem is null.
            Assert.Equal("GOSPEL", EventPagePlanner.ValidName(" GOSPEL ", pages, pages[1], out problem));
            Assert.Null(problem);
            // An overlong name comes back shortened rather than refused: the expected result is
            // the 39 x's without the trailing " yz".
            Assert.Equal(new string('x', 39), EventPagePlanner.ValidName(new string('x', 39) + " yz", pages, null, out problem));
            // Null matches " REGULAR", so null stands for the everyday page. "" does not match
            // Gospel. Case and trailing spaces are ignored.
            Assert.True(EventPagePlanner.SamePage(null, " REGULAR") && !EventPagePlanner.SamePage("", "Gospel") && EventPagePlanner.SamePage("gospel ", "Gospel"));
        }

        static ScheduleEvent E(string name, double hour, string page = "", string action = "Play Audio")
        {
            // StartTime sits on a fixed day in 2000, yet the rundown places rows on the requested
            // day, so only its time of day is used there.
            return new ScheduleEvent { Name = name, Page = page, Action = action, FilePath = "/music/" + name + ".mp3", StartTime = new DateTime(2000, 1, 1).AddHours(hour) };
        }

        // Printed schedule of one day: each event on the page active at its time, hours, repeats, transfers.
        [Fact]
        public void PrintedScheduleForDay()
        {
            // News uses an hour list at minute 5, and 99 is not a valid hour. With pages on, 6:05
            // and 8:05 fall in Gospel or Special, so only 2:05 PM stays on Regular.
            var news = E("News", 0); news.Hours = "14,6,8,99"; news.Minute = 5;
            // The transfer row shows the start and reconnect times joined by an arrow. It appears
            // only once, at 1 PM, despite Hours "3".
            var transfer = E("Transfer", 13, "", "Connection Transfer"); transfer.Hours = "3"; transfer.ConnectionReconnectTime = new DateTime(2000, 1, 1, 13, 30, 0);
            // A random-folder event is listed as "Random from" plus the folder's name.
            var random = E("Jingle", 15, "", "Play Random File from Folder"); random.FilePath = "/music/jingles/";
            // A repeating event gets one row, with "· every 15 min" added to its time text.
            var liner = E("Liner", 5); liner.RepeatMinutes = 15;
            // The run dates start the day after Sun, so the campaign is absent.
            var campaign = E("Campaign", 16); campaign.HasRunDates = true; campaign.RunFrom = Sun.AddDays(1); campaign.RunUntil = Sun.AddDays(9);
            // A Mon,Tue event never appears on a Sunday.
            var weekday = E("Weekday", 16); weekday.Days = "Mon,Tue";
            // Events marked IncludeInPrint false and disabled events are both left out.
            var hidden = E("Hidden", 16); hidden.IncludeInPrint = false;
            var off = E("Off", 16); off.Enabled = false;
            // Hymn names its page in lower case and still runs while Gospel is active, keeping its
            // typed page text. Late hymn at 10 falls in Special's time and is dropped. The null
            // entry is skipped.
            var events = new[] { news, transfer, random, liner, campaign, weekday, hidden, off, E("Hymn", 6.5, "gospel"), E("Late hymn", 10, "Gospel"), E("alpha", 14 + 5 / 60.0, "", "Go Live"), null };
            // True turns pages on. The lambda supplies length text per file path, here only for
            // News. The 10 AM time of the day argument does not cut earlier rows: the 5 AM Liner
            // still appears.
            var rows = ScheduleRundown.ForDay(events, Pages(), Sun.AddHours(10), true, p => p.EndsWith("News.mp3") ? "3:25" : null);
            // Rows are ordered by time. At 2:05 PM, alpha comes ahead of News although News comes
            // first in the input. Empty pages print as Regular, and non-file actions show the
            // action in the file column.
            Assert.Equal(new[] {
                "5:00:00 AM · every 15 min|Liner|Regular|Liner.mp3|", "6:30:00 AM|Hymn|gospel|Hymn.mp3|", "1:00:00 PM → 1:30:00 PM|Transfer|Regular|Connection Transfer|",
                "2:05:00 PM|alpha|Regular|Go Live|", "2:05:00 PM|News|Regular|News.mp3|3:25", "3:00:00 PM|Jingle|Regular|Random from jingles|" },
                rows.Select(r => r.TimeText + "|" + r.Name + "|" + r.Page + "|" + r.File + "|" + r.Length));
            // Time carries the real moment on the requested day, not the event's stored date.
            Assert.Equal(Sun.AddHours(13), rows[2].Time);
            // Each row keeps a reference to its source event.
            Assert.Same(news, rows[4].Event);
            // Pages off: only Regular events, at every hour.
            rows = ScheduleRundown.ForDay(events, Pages(), Sun, false);
            // With pages off, Gospel events vanish and the hour list yields News at 6:05, 8:05 and
            // 2:05 PM. Hour 99 gives no row.
            Assert.Equal(new[] { "Liner", "News", "News", "Transfer", "alpha", "News", "Jingle" }, rows.Select(r => r.Name));
            // Under an hour the text is m:ss, otherwise h:mm:ss. 90005 s shows as 25 hours rather
            // than rolling into days.
            Assert.Equal(new[] { "59:59", "1:00:00", "25:00:05" }, new[] { 3599, 3600, 90005 }.Select(s => ScheduleRundown.LengthText(TimeSpan.FromSeconds(s))));
        }

        // The schedule screen lists events by first run with their start text, and refuses exact duplicates.
        [Fact]
        public void ScheduleGridAndDuplicates()
        {
            TestHome.Fresh();
            using (var form = new MainForm())
            {
                var news = E("News", 0); news.Hours = "14,6"; news.Minute = 30;
                // SaveEvent returns true for each of these three distinct events.
                Assert.True(form.SaveEvent(null, news));
                Assert.True(form.SaveEvent(null, E("Morning", 5.25)));
                var liner = E("Liner", 7); liner.RepeatMinutes = 20;
                Assert.True(form.SaveEvent(null, liner));
                // Entries are ordered by first run. The hour list "14,6" prints ascending as 6:30
                // AM · 2:30 PM, an empty page shows as General, and a repeating event reads "from
                // ..., every 20 min".
                Assert.Equal(new[] { "5:15:00 AM   Morning   General   Play Audio", "6:30:00 AM · 2:30:00 PM   News   General   Play Audio", "from 7:00:00 AM, every 20 min   Liner   General   Play Audio" },
                    form.ScheduleList.Items.Cast<object>().Select(form.ScheduleList.GetItemText));
                // The saves leave the profile file on disk.
                Assert.True(File.Exists(MainForm.ProfilePath));
            }
        }

        // What counts as the same event: page, action, days, file for file actions, repeat, hours or time.
        [Fact]
        public void DuplicateRulesAndRequiredPath()
        {
            var a = E("A", 6); a.Days = "Mon,Wed"; a.FilePath = "C:\\a.mp3";
            // b differs from a in name and formatting only: reordered days with other case and
            // spaces, a path with other case and spaces, and a blank action. The blank action
            // still matches a's Play Audio. The change is applied next, and the result is true
            // when FindDuplicate returns a. The null entry and b itself are never the answer.
            Func<Action<ScheduleEvent>, bool> dup = change =>
            {
                var b = E("B", 6); b.Days = " wed, MON"; b.FilePath = " c:\\A.mp3 "; b.Action = " "; change(b);
                return ScheduleRules.FindDuplicate(new[] { a, b, null }, b) == a;
            };
            // A different name alone does not make events distinct.
            Assert.True(dup(b => { }));
            Assert.False(dup(b => b.FilePath = "c:\\b.mp3"));
            Assert.False(dup(b => b.Page = "Gospel"));
            Assert.False(dup(b => b.Days = "Mon"));
            Assert.False(dup(b => b.RepeatMinutes = 15));
            Assert.False(dup(b => b.StartTime = b.StartTime.AddSeconds(1)));
            // b with an hour list is distinct from a, which has the same hour but uses StartTime
            // only.
            Assert.False(dup(b => b.Hours = "6"));
            a.Hours = "6,14"; a.Minute = 30;
            // Once both use hour lists, invalid entries and order are ignored, and StartTime no
            // longer counts.
            Assert.True(dup(b => { b.Hours = "14, 6,x,-3"; b.Minute = 30; b.StartTime = DateTime.MinValue; }));
            // A different minute makes them distinct.
            Assert.False(dup(b => { b.Hours = "14,6"; b.Minute = 31; }));
            a.Action = "go live";
            // The action is compared regardless of case, and the file path is ignored for Go Live.
            Assert.True(dup(b => { b.Action = "Go Live"; b.Hours = "6,14"; b.Minute = 30; b.FilePath = "x"; }));
            a.Action = "Connection Transfer"; a.ConnectionReconnectTime = new DateTime(2000, 1, 1, 7, 0, 0);
            // For transfers only the reconnect time of day matters: three days later at the same
            // clock still matches, while one minute later does not.
            Assert.True(dup(b => { b.Action = a.Action; b.ConnectionReconnectTime = a.ConnectionReconnectTime.AddDays(3); }));
            Assert.False(dup(b => { b.Action = a.Action; b.ConnectionReconnectTime = a.ConnectionReconnectTime.AddMinutes(1); }));
            // An event is never reported as a duplicate of itself.
            Assert.Null(ScheduleRules.FindDuplicate(new[] { a }, a));

            bool folder;
            var e = E("X", 1, "", "Play Random File from Folder"); e.FilePath = " \"D:\\Jingles\" ";
            // Surrounding spaces and quotes are stripped, and folder reports that a folder is
            // expected.
            Assert.Equal("D:\\Jingles", ScheduleRules.RequiredPath(e, out folder));
            Assert.True(folder);
            e.Action = "Run BAT File";
            // A BAT file action needs the same path, but as a file.
            Assert.Equal("D:\\Jingles", ScheduleRules.RequiredPath(e, out folder));
            Assert.False(folder);
            e.Action = "Run Program";
            // Run Program needs no path here, so the answer is null.
            Assert.Null(ScheduleRules.RequiredPath(e, out folder));
            e.Action = ""; e.FilePath = " ";
            // A blank action with a blank path also yields null.
            Assert.Null(ScheduleRules.RequiredPath(e, out folder));
        }

        // Grid text helpers, group colors and the events-off timer.
        [Fact]
        public void GridTextColorsAndEventsOff()
        {
            var t = E("T", 13, "", "Connection Transfer"); t.ConnectionReconnectTime = new DateTime(2000, 1, 1, 13, 30, 0); t.Hours = "5";
            // The transfer start text ignores Hours and shows both times with an arrow.
            Assert.Equal("1:00:00 PM → 1:30:00 PM", ScheduleDisplay.StartText(t));
            // 24, -1 and "x" are dropped, and repeated hours appear once, sorted.
            Assert.Equal(new[] { 0, 6, 14, 23 }, ScheduleDisplay.HourList(" 14,6,6,24,-1,x,0,23"));
            var r = E("R", 2); r.Hours = "1"; r.RepeatMinutes = 5;
            // The repeating R ignores its hour list and first runs at its 2 AM StartTime, 7200 s.
            // A null event sorts last with int.MaxValue.
            Assert.Equal(new[] { 7200, 7200, int.MaxValue }, new[] { r, E("S", 2), null }.Select(ScheduleDisplay.FirstRunSeconds));
            Assert.Equal(Color.FromArgb(217, 70, 239), ScheduleDisplay.GroupColor(" ab"));
            // Group names are trimmed and compared regardless of case, so both give one color.
            Assert.Equal(ScheduleDisplay.GroupColor("News"), ScheduleDisplay.GroupColor("NEWS "));
            Assert.Equal(Color.FromArgb(45, 50, 60), ScheduleDisplay.DividerColor(Color.Lime));
            // A bright color gets a dark divider and a dark color gets a light one.
            Assert.Equal(Color.FromArgb(225, 230, 238), ScheduleDisplay.DividerColor(Color.Navy));
            Assert.Equal("Wait for song", ScheduleDisplay.ModeText(false));
            // Zero falls back to 30, 1 is raised to 5, 500 is capped at 240, and 45 stays.
            Assert.Equal(new[] { 30, 5, 5, 240, 45 }, new[] { 0, 1, 5, 500, 45 }.Select(EventsOffMath.ClampMinutes));
            // Negative time shows 0:00. Below an hour it is m:ss, and an hour shows as 1:00:00.
            Assert.Equal(new[] { "0:00", "12:40", "1:00:00" }, new[] { -3, 760, 3600 }.Select(s => EventsOffMath.Countdown(TimeSpan.FromSeconds(s))));
            // PreTick is true only with AddToAdReport set, and false for null.
            Assert.True(EventsOffMath.PreTick(new ScheduleEvent { AddToAdReport = true }) && !EventsOffMath.PreTick(new ScheduleEvent()) && !EventsOffMath.PreTick(null));
        }

        static Track T(string path, bool scheduled = false, double queuedMinutesAgo = 0, int maxWait = 0)
        {
            // A queuedMinutesAgo of 0 leaves QueuedAt at DateTime.MinValue. Otherwise QueuedAt is
            // that many minutes before the fixed Now.
            return new Track { FilePath = path, IsScheduled = scheduled, QueuedAt = queuedMinutesAgo == 0 ? DateTime.MinValue : Now.AddMinutes(-queuedMinutesAgo), MaximumWaitMinutes = maxWait };
        }
        /// <summary>
        /// Fixing Now keeps queue ages the same on every run.
        /// </summary>
        static readonly DateTime Now = new DateTime(2026, 3, 2, 10, 0, 0);

        // After a shutdown during a scheduled item, the waiting items line up and the playlist continues with the song due.
        [Fact]
        public void ResumeAfterShutdownLinesUpWaitingEvents()
        {
            // Ages in minutes: ad1 12, ad2 10, old 45, and strict 8 with a 5-minute maximum wait.
            var list = new List<Track> { T("a"), T("ad1", true, 12), T("ad2", true, 10), T("old", true, 45), T("strict", true, 8, 5), T("b"), T("c") };
            // "AD1" still finds ad1 at index 1. It is reported as interrupted and removed. old and
            // strict are too late, since strict has waited 8 of its allowed 5 minutes, while ad2
            // at 10 minutes stays. After removal ad2 lines up at 1 and the due b sits at 2.
            var r = StartupScheduleRecovery.Recover(list, 1, "AD1", 2, "b", Now, false);
            Assert.Equal("ad1", r.Interrupted.FilePath);
            Assert.Equal(new[] { "old", "strict" }, r.TooLate.Select(x => x.FilePath));
            Assert.Equal(new[] { "a", "ad2", "b", "c" }, list.Select(x => x.FilePath));
            Assert.Equal(1, r.LineUpIndex);
            Assert.Equal(2, r.NormalIndex);

            // A normal song was playing: waiting items follow it; without a due song the one after it continues.
            list = new List<Track> { T("a"), T("b"), T("ad", true, 1), T("c") };
            // No due song (-1, null) means nothing is removed. ad after b lines up, and the normal
            // play resumes at c, index 3.
            r = StartupScheduleRecovery.Recover(list, 1, "b", -1, null, Now, false);
            Assert.Null(r.Interrupted);
            Assert.Equal(new[] { "a", "b", "ad", "c" }, list.Select(x => x.FilePath));
            Assert.Equal(new[] { 2, 3 }, new[] { r.LineUpIndex, r.NormalIndex });
            // Nothing waiting: the song after the one playing, wrapping only with repeat.
            list = new List<Track> { T("a"), T("b") };
            // No scheduled track means nothing to line up.
            Assert.Equal(-1, StartupScheduleRecovery.Recover(list, 1, "b", -1, "", Now, false).LineUpIndex);
            // Past the last song, repeat wraps the normal index to 0.
            Assert.Equal(0, StartupScheduleRecovery.Recover(list, 1, "b", -1, "", Now, true).NormalIndex);
            // A null list gives -1 even with repeat.
            Assert.Equal(-1, StartupScheduleRecovery.Recover(null, 0, "a", 0, "a", Now, true).LineUpIndex);
        }

        // Which song is lined up from the saved index and path.
        [Theory]
        [InlineData(1, "B", false, 2)]
        [InlineData(0, "c", false, 3)]   // the song moved: the match found
        [InlineData(2, "b", false, 2)]   // two matches as near: the earlier one
        [InlineData(2, "gone", false, 2)] // the song was removed: the same place
        [InlineData(9, "gone", false, -1)]
        [InlineData(9, "gone", true, 0)]
        [InlineData(3, "b", false, -1)]
        [InlineData(3, "b", true, 0)]
        [InlineData(-1, null, true, -1)]
        public void ResumePlanNextIndex(int lastIndex, string lastPath, bool repeat, int expected)
        {
            // In a,b,c,b: "B" at 1 matches b regardless of case, so the next is 2. c has moved to
            // 2, so the next is 3. From 2, b at 1 and 3 are equally near and the earlier wins,
            // giving 2. A missing song keeps index 2. From 9 or from the last b the answer is -1,
            // or 0 with repeat. A -1 saved index stays -1 even with repeat.
            Assert.Equal(expected, ResumePlan.NextIndex(new[] { "a", "b", "c", "b" }, lastIndex, lastPath, repeat));
            // An empty list has no next song, even with repeat.
            Assert.Equal(-1, ResumePlan.NextIndex(new string[0], 0, "a", true));
        }

        // Playlist math around the resume, and the now-playing text sent to the stream.
        [Fact]
        public void ShowPlaylistMathAndStreamText()
        {
            var list = new List<Track> { T("s1", true), T("s2", true), null, T("s3", true) };
            // Three scheduled tracks exist but 2 are counted, so s3 beyond the null entry is not
            // reached.
            Assert.Equal(2, ShowPlaylistMath.WaitingScheduled(list, -1).Count);
            Assert.Empty(ShowPlaylistMath.WaitingScheduled(list, -2));
            Func<string, List<Track>> L = s => s.Select(c => T(c.ToString())).ToList();
            // Eight of ten tracks shared, in any order, count as the same list.
            Assert.True(ShowPlaylistMath.SameList(L("abcdefghij"), L("jihgfedcXY")));
            // Seven of ten shared does not.
            Assert.False(ShowPlaylistMath.SameList(L("abcdefghij"), L("abcdefgXYZ")));
            // Nine shared with a changed length is refused.
            Assert.False(ShowPlaylistMath.SameList(L("abcdefghij"), L("abcdefghiXYZ")));
            // Repeated tracks do not count more than once.
            Assert.False(ShowPlaylistMath.SameList(L("aaaaa"), L("abcde")));
            // Two empty lists are not the same list.
            Assert.False(ShowPlaylistMath.SameList(L(""), L("")));
            // With 3 items, 5 wraps to 0 with repeat or clamps to 2 without. -4 becomes 0 and 1
            // stays 1. With no items the answer is -1.
            Assert.Equal(new[] { 0, 2, 0, 1, -1 }, new[] { ShowPlaylistMath.ResumeIndex(5, 3, true), ShowPlaylistMath.ResumeIndex(5, 3, false), ShowPlaylistMath.ResumeIndex(-4, 3, false), ShowPlaylistMath.ResumeIndex(1, 3, false), ShowPlaylistMath.ResumeIndex(0, 0, true) });
            // Minutes are not rolled into hours: 4505 s is 75:05. Negative time shows 0:00.
            Assert.Equal(new[] { "75:05", "0:00" }, new[] { 4505, -2 }.Select(s => ShowPlaylistMath.Clock(TimeSpan.FromSeconds(s))));

            var ad = new Track { FilePath = "/ads/Joe's Diner - Fall Special.mp3", Title = "Spot 7", Artist = "Joe", IsScheduled = true };
            // A scheduled track shows its file name without extension, not its tags.
            Assert.Equal("Joe's Diner - Fall Special", StreamMetadataText.For(ad));
            ad.IsScheduled = false;
            // An unscheduled track shows Artist - Title.
            Assert.Equal("Joe - Spot 7", StreamMetadataText.For(ad));
            // A blank artist with no title falls back to the file name.
            Assert.Equal("Joe's Diner - Fall Special", StreamMetadataText.For(new Track { FilePath = ad.FilePath, Artist = " " }));
            // With an empty path, a scheduled track shows its Title.
            Assert.Equal("Spot", StreamMetadataText.For(new Track { FilePath = "", Title = "Spot", IsScheduled = true }));
            Assert.Equal("", StreamMetadataText.For(null));
        }

        static string Mp3(string path, int rate, double seconds)
        {
            var format = new WaveFormat(rate, 16, 2);
            // Four bytes per sample frame: two 16-bit channels.
            var pcm = new byte[(int)(rate * seconds) * 4];
            // Each sine sample goes low byte first into both the left and the right channel.
            for (int i = 0; i < pcm.Length / 4; i++) { short v = (short)(8000 * Math.Sin(i * 0.05)); pcm[4 * i] = pcm[4 * i + 2] = (byte)v; pcm[4 * i + 1] = pcm[4 * i + 3] = (byte)(v >> 8); }
            // LAME encodes the PCM at 128 kbps into the given path.
            using (var w = new NAudio.Lame.LameMP3FileWriter(path, format, 128)) w.Write(pcm, 0, pcm.Length);
            return path;
        }
        static List<Mp3Frame> Frames(string path)
        {
            var list = new List<Mp3Frame>(); Mp3Frame f;
            // LoadFromStream returns null at the end of the stream, which ends the count.
            using (var s = File.OpenRead(path)) while ((f = Mp3Frame.LoadFromStream(s)) != null) list.Add(f);
            return list;
        }

        // Join a show's numbered segments: find them, read their cue sheets, join the MP3s, merge and save the cue sheet.
        [Fact]
        public void JoinSegmentsWithCueSheets()
        {
            string dir = TestHome.Temp(), show = "Morning Show_2026-11-16";
            // The third segment's name differs from the others only in case.
            string seg1 = Mp3(Path.Combine(dir, "1 " + show + ".mp3"), 44100, 1), seg2 = Mp3(Path.Combine(dir, "2 " + show + ".mp3"), 44100, 2), seg3 = Mp3(Path.Combine(dir, "3 MORNING show_2026-11-16.mp3"), 44100, 0.5);
            // Frame counts are taken before seg1 gets the tag, so they count audio frames only.
            int n1 = Frames(seg1).Count, n2 = Frames(seg2).Count, n3 = Frames(seg3).Count;
            // An ID3v2 tag whose body looks like an MP3 frame header.
            var tag = new byte[10 + 600]; "ID3".Select((c, i) => tag[i] = (byte)c).ToList(); tag[3] = 3; tag[8] = 600 >> 7; tag[9] = 600 & 127;
            tag[10] = 0xFF; tag[11] = 0xFB; tag[12] = 0x90; tag[13] = 0x64;
            File.WriteAllBytes(seg1, tag.Concat(File.ReadAllBytes(seg1)).ToArray());
            // INDEX 00:00:30 means 30 frames at 75 per second, which is 0.4 s. Doubled quotes
            // inside TITLE stand for one quote.
            File.WriteAllText(Path.Combine(dir, "1 " + show + ".cue"), "PERFORMER \"Host\"\nTITLE \"Show\"\n  TRACK 01 AUDIO\n    PERFORMER \"Abba\"\n    TITLE \"SOS\"\n    INDEX 01 00:00:00\n  TRACK 02 AUDIO\n    TITLE \"Say \"\"Hi\"\"\"\n    INDEX 01 00:00:30\n");
            // The quoted title keeps its comma, and the row with offset "bad" is dropped.
            File.WriteAllText(Path.Combine(dir, "2 " + show + ".csv"), "offset,media_type,title,artist,album,year\n00:00:01.250,music,\"Hello, World\",Band,,\nbad,music,x,y,,\n");
            File.WriteAllText(Path.Combine(dir, "1 Evening.mp3"), "");
            // The Evening show has an older write time, and it is listed after the main show.
            File.SetLastWriteTime(Path.Combine(dir, "1 Evening.mp3"), DateTime.Now.AddDays(-1));
            // Number 0, number 12345, an unnumbered name and a .txt file are none of them listed
            // as segments.
            foreach (var n in new[] { "0 " + show + ".mp3", "12345 " + show + ".mp3", "Notes.mp3", "1 " + show + ".txt" }) File.WriteAllText(Path.Combine(dir, n), "");

            // seg1 in upper case is passed a second time yet is counted once.
            var shows = SegmentJoin.FindShows(Directory.GetFiles(dir).Concat(new[] { seg1.ToUpperInvariant() }));
            Assert.Equal(new[] { show + ":1,2,3", "Evening:1" }, shows.Select(s => s[0].ShowKey + ":" + string.Join(",", s.Select(x => x.Number))));
            // Each segment's cue path is its .cue or .csv file, or empty when it has none.
            Assert.Equal(new[] { ".cue", ".csv", "" }, shows[0].Select(s => Path.GetExtension(s.CuePath)));

            string joined = Path.Combine(dir, show + ".mp3"); var progress = new List<int>();
            // Progress reports each segment's index as it is joined.
            var lengths = SegmentJoin.JoinMp3(shows[0].Select(s => s.Path).ToList(), joined, progress.Add);
            Assert.Equal(new[] { 0, 1, 2 }, progress);
            // Each segment's leading Info frame is left out, both from the joined file and from its length.
            Assert.Equal(new[] { n1, n2, n3 }.Select(n => (long)Math.Round((n - 1) * 1152 * 1000.0 / 44100)), lengths);
            var out1 = Frames(joined);
            // One Info frame from each of the three segments is missing.
            Assert.Equal(n1 + n2 + n3 - 3, out1.Count);
            // The joined file starts with audio: neither the tag nor an Info frame shows in its
            // first 64 bytes.
            Assert.DoesNotContain("Info", System.Text.Encoding.ASCII.GetString(out1[0].RawData, 0, 64));
            // The temporary ".joining" file is gone once the join succeeds.
            Assert.False(File.Exists(joined + ".joining"));

            // Entries of each segment are shifted by the lengths before it, so segment 2's 1.25 s
            // entry lands at lengths[0]/1000 + 1.25 s. Segment 3 has no sheet and adds nothing. An
            // entry without a performer has an empty artist.
            var merged = SegmentJoin.Merge(shows[0].Select(s => SegmentJoin.ReadCue(s.CuePath)).ToList(), lengths);
            Assert.Equal(new[] { "00:00:00.000 Abba SOS", "00:00:00.400  Say \"Hi\"", "00:00:" + (lengths[0] / 1000.0 + 1.25).ToString("00.000", System.Globalization.CultureInfo.InvariantCulture) + " Band Hello, World" },
                merged.Select(m => m.StartTime + " " + m.Artist + " " + m.Title));
            File.WriteAllText(Path.Combine(dir, show + ".cue"), SegmentJoin.CueText(show, show + ".mp3", merged));
            File.WriteAllText(Path.Combine(dir, show + ".csv"), SegmentJoin.CsvText(merged));
            // The CSV keeps offsets to the millisecond.
            Assert.Equal(merged.Select(m => m.OffsetMilliseconds), SegmentJoin.ReadCue(Path.Combine(dir, show + ".csv")).Select(m => m.OffsetMilliseconds));
            var cue = SegmentJoin.ReadCue(Path.Combine(dir, show + ".cue"));
            Assert.Equal(merged.Select(m => m.Title + m.Artist), cue.Select(m => m.Title + m.Artist));
            // The CUE sheet stores 1/75 s frames, so up to 13 ms can be lost, since 1000/75 ≈
            // 13.3.
            Assert.All(cue.Zip(merged, (c, m) => m.OffsetMilliseconds - c.OffsetMilliseconds), d => Assert.InRange(d, 0, 13));
            Assert.Equal(new[] { "PERFORMER \"Various Artists\"", "TITLE \"" + show + "\"", "FILE \"" + show + ".mp3\" MP3" }, File.ReadAllLines(Path.Combine(dir, show + ".cue")).Take(3));
        }

        // Segments recorded with other settings are refused and leave no half-joined file.
        [Fact]
        public void JoinRefusesMixedSampleRates()
        {
            string dir = TestHome.Temp(), output = Path.Combine(dir, "Show.mp3");
            // This earlier output must still be intact after the failed join.
            File.WriteAllText(output, "earlier join");
            var parts = new List<string> { Mp3(Path.Combine(dir, "1 Show.mp3"), 44100, 0.3), Mp3(Path.Combine(dir, "2 Show.mp3"), 22050, 0.3) };
            var ex = Assert.Throws<InvalidOperationException>(() => SegmentJoin.JoinMp3(parts, output, null));
            // The message names the offending segment and its sample rate.
            Assert.Contains("2 Show.mp3 was recorded with different audio settings (22050 Hz)", ex.Message);
            Assert.Equal("earlier join", File.ReadAllText(output));
            // Neither the old output nor any temporary file is changed by the refused join.
            Assert.False(File.Exists(output + ".joining"));
            // A missing input raises FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => SegmentJoin.JoinMp3(new[] { Path.Combine(dir, "missing.mp3") }, output, null));
        }

        // Cue text keeps INDEX times increasing, CSV fields and clocks parse, segment names and redo takes.
        [Fact]
        public void CueTextClocksAndSegmentNames()
        {
            // 61000 ms is 01:01:00, and 61005 ms falls in the same frame. 3000 ms lies earlier
            // than both.
            var entries = new List<CueEntry> { new CueEntry { OffsetMilliseconds = 61000, Title = "A" }, new CueEntry { OffsetMilliseconds = 61005, Title = "B" }, new CueEntry { OffsetMilliseconds = 3000 } };
            // Each INDEX is raised to one frame after the previous one, giving :00, :01 and :02.
            // Substring(9) skips "INDEX 01 ".
            Assert.Equal(new[] { "01:01:00", "01:01:01", "01:01:02" }, SegmentJoin.CueText("t", "t.wav", entries).Split('\n').Where(l => l.Contains("INDEX 01")).Select(l => l.Trim().Substring(9)));
            // A .wav file gets the WAVE type.
            Assert.Contains("FILE \"t.wav\" WAVE", SegmentJoin.CueText("t", "t.wav", entries));
            long ms;
            Assert.True(SegmentJoin.TryParseClock(" 01:02:03.5", out ms));
            // 1 h 2 min 3.5 s is 3723500 ms, and the leading space is allowed.
            Assert.Equal(3723500, ms);
            // Two-part and non-numeric clocks are refused.
            Assert.False(SegmentJoin.TryParseClock("02:03", out ms) || SegmentJoin.TryParseClock("a:02:03", out ms));
            // 100000000 ms is 27 h 46 min 40 s, and hours do not wrap into days.
            Assert.Equal("27:46:40.000", SegmentJoin.ClockText(100000000));
            Assert.Equal("00:00:00.000", SegmentJoin.ClockText(-5));
            // "/" becomes "_", and the outer spaces and trailing dots are trimmed.
            Assert.Equal("Show_ Part 2", SegmentJoin.SafeShowName(" Show/ Part 2.. "));
            // With numbering on, 0 still gives "1 " and 7 gives "7 ". With numbering off the
            // prefix is empty.
            Assert.Equal(new[] { "1 ", "7 ", "" }, new[] { RecordingSegmentMath.Prefix(true, 0), RecordingSegmentMath.Prefix(true, 7), RecordingSegmentMath.Prefix(false, 7) });
            string dir = TestHome.Temp(), take = Path.Combine(dir, "1 Show.mp3");
            Directory.CreateDirectory(Path.Combine(dir, "Redo takes"));
            File.WriteAllText(Path.Combine(dir, "Redo takes", "1 Show (take 1).mp3"), "");
            // Take 1 already exists in "Redo takes", so the next path is take 2 in that folder.
            Assert.Equal(Path.Combine(dir, "Redo takes", "1 Show (take 2).mp3"), RecordingSegmentMath.RedoTakePath(take));
        }
    }
}
