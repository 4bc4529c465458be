using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using NAudio.Wave;
using TagLibFile = TagLib.File;
using TagLib;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace NorreZo
{
    [Serializable]
    public class EventPage
    {
        public string Name = "";
        public List<EventPageWindow> Windows = new List<EventPageWindow>();
        public bool ManualOn;
        public bool ShowCountdown;
        public string Color = "";
    }

    /// <summary>The page rules in one place.</summary>
    public static class EventPagePlanner
    {
        public const string RegularName = "Regular";

        public static bool IsRegular(string page)
        {
            return string.IsNullOrWhiteSpace(page) || string.Equals(page.Trim(), RegularName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool SamePage(string a, string b)
        {
            return IsRegular(a) ? IsRegular(b) : (!IsRegular(b) && string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The instant this window covers right now, or null if it does not cover this moment.</summary>
        public static DateTime? CoveringStart(EventPageWindow w, DateTime t)
        {
            // Empty or inverted windows never cover anything; every other method skips them the
            // same way.
            if (w == null || w.End <= w.Start) return null;
            if (!w.RepeatWeekly)
                return t >= w.Start && t < w.End ? (DateTime?)w.Start : null;
            // A weekly window has no occurrences before its first Start, so earlier instants are
            // never covered.
            if (t < w.Start) return null;
            var length = w.End - w.Start;
            // A weekly window longer than a week would overlap its own next occurrence, so its
            // length is clipped to seven days.
            if (length.TotalDays > 7) length = TimeSpan.FromDays(7);
            // The candidate occurrence is whichever week contains t; also check the previous week
            // so an end that wraps past the weekly start still counts.
            int weeks = (int)Math.Floor((t - w.Start).TotalDays / 7.0);
            // Only this week's and the previous week's occurrence can cover t, because length is
            // capped at seven days; the floor at week 0 keeps occurrences before the first start
            // out.
            for (int wk = weeks; wk >= Math.Max(0, weeks - 1); wk--)
            {
                DateTime s0 = w.Start.AddDays(7 * wk);
                if (t >= s0 && t < s0 + length) return s0;
            }
            return null;
        }

        /// <summary>Which named page is in force at t; "" when the Regular programme is.
        /// A card held on with MANUAL ON always wins. Otherwise the covering window that started
        /// most recently wins, whichever page it is in.</summary>
        public static string ActivePageAt(IEnumerable<EventPage> pages, DateTime t)
        {
            // The empty string stands for Regular, so SamePage treats it as the everyday
            // programme.
            string best = "";
            DateTime bestStart = DateTime.MinValue;
            foreach (EventPage p in pages ?? Enumerable.Empty<EventPage>())
            {
                if (p == null || IsRegular(p.Name)) continue;
                // MANUAL ON returns at once, so when several cards are held on, the first one in
                // list order wins.
                if (p.ManualOn) return p.Name;
                foreach (EventPageWindow w in p.Windows ?? new List<EventPageWindow>())
                {
                    DateTime? s = CoveringStart(w, t);
                    if (s == null) continue;
                    // Ties keep the earlier page in list order, because only a strictly later
                    // start replaces the current best.
                    if (best.Length == 0 || s.Value > bestStart) { best = p.Name; bestStart = s.Value; }
                }
            }
            return best;
        }

        /// <summary>Every instant in (from, to] at which any window starts or ends.</summary>
        public static List<DateTime> Boundaries(IEnumerable<EventPage> pages, DateTime from, DateTime to)
        {
            var set = new HashSet<DateTime>();
            foreach (EventPage p in pages ?? Enumerable.Empty<EventPage>())
            {
                if (p == null || IsRegular(p.Name)) continue;
                foreach (EventPageWindow w in p.Windows ?? new List<EventPageWindow>())
                {
                    if (w == null || w.End <= w.Start) continue;
                    var length = w.End - w.Start;
                    if (!w.RepeatWeekly)
                    {
                        if (w.Start > from && w.Start <= to) set.Add(w.Start);
                        if (w.End > from && w.End <= to) set.Add(w.End);
                        continue;
                    }
                    if (length.TotalDays > 7) length = TimeSpan.FromDays(7);
                    // The loop starts one week before the occurrence containing from, so an end
                    // that falls inside (from, to] is still found when its start came before from.
                    int wk = Math.Max(0, (int)Math.Floor((from - w.Start).TotalDays / 7.0) - 1);
                    // The 10000-week cap bounds the loop; the break on s > to normally ends it
                    // much sooner.
                    for (int n = wk; n < wk + 10000; n++)
                    {
                        DateTime s = w.Start.AddDays(7 * n);
                        if (s > to) break;
                        if (s > from && s <= to) set.Add(s);
                        DateTime e = s + length;
                        if (e > from && e <= to) set.Add(e);
                    }
                }
            }
            // The HashSet removes instants shared by several windows, and sorting lets callers
            // walk the boundaries in time order.
            return set.OrderBy(x => x).ToList();
        }

        /// <summary>The next instant after t at which the active page changes, and what it becomes.
        /// Returns DateTime.MaxValue when nothing changes it within the next eight days.</summary>
        public static DateTime NextChange(IEnumerable<EventPage> pages, DateTime t, out string nextPage)
        {
            var list = (pages ?? Enumerable.Empty<EventPage>()).ToList();
            string cur = ActivePageAt(list, t);
            // Only instants where some window starts or ends can change the active page, so
            // testing the boundaries is enough. A change that MANUAL ON causes is not a boundary
            // and is not found here.
            foreach (DateTime b in Boundaries(list, t, t.AddDays(8)))
            {
                string p = ActivePageAt(list, b);
                // Boundaries where the page stays the same (for example a window ending inside
                // another of the same page) are skipped.
                if (!SamePage(p, cur)) { nextPage = p; return b; }
            }
            nextPage = cur;
            return DateTime.MaxValue;
        }

        /// <summary>The pages (and when each takes over) across a whole span.</summary>
        public static List<KeyValuePair<DateTime, string>> Segments(IEnumerable<EventPage> pages, DateTime from, DateTime to)
        {
            var list = (pages ?? Enumerable.Empty<EventPage>()).ToList();
            // The first segment always begins at from, even when nothing changes after it.
            var segs = new List<KeyValuePair<DateTime, string>> { new KeyValuePair<DateTime, string>(from, ActivePageAt(list, from)) };
            foreach (DateTime b in Boundaries(list, from, to))
            {
                // A boundary exactly at to is left out because the span is treated as half-open.
                if (b >= to) break;
                string p = ActivePageAt(list, b);
                if (!SamePage(p, segs[segs.Count - 1].Value)) segs.Add(new KeyValuePair<DateTime, string>(b, p));
            }
            return segs;
        }

        /// <summary>Other named pages whose windows overlap this one. Empty list = no conflict.</summary>
        public static List<string> Overlaps(IEnumerable<EventPage> pages, string pageName, EventPageWindow w)
        {
            var hits = new List<string>();
            if (w == null || w.End <= w.Start) return hits;
            foreach (EventPage p in pages ?? Enumerable.Empty<EventPage>())
            {
                if (p == null || IsRegular(p.Name) || SamePage(p.Name, pageName)) continue;
                foreach (EventPageWindow o in p.Windows ?? new List<EventPageWindow>())
                {
                    if (o == null || o.End <= o.Start) continue;
                    // The check runs both ways because OverlapsWithin only tests whether b covers
                    // a's start or starts while a runs. One hit per page is enough, so the loop
                    // stops there.
                    if (OverlapsWithin(w, o) || OverlapsWithin(o, w)) { hits.Add(p.Name + " (" + Describe(o) + ")"); break; }
                }
            }
            return hits;
        }

        /// <summary>Do two single windows look at an instant together? Weekly windows are checked
        /// across the next 53 weeks so a one-hour overlap is found wherever it falls.</summary>
        static bool OverlapsWithin(EventPageWindow a, EventPageWindow b)
        {
            // 371 days is 53 weeks, so every weekday alignment with a single window within a year
            // is tried.
            DateTime until = a.RepeatWeekly ? a.Start.AddDays(371) : a.End;
            foreach (DateTime s0 in OccurrenceStarts(a, until))
            {
                // The length here is not clipped to seven days, unlike CoveringStart.
                DateTime e0 = s0 + (a.End - a.Start);
                if (CoveringStart(b, s0) != null) return true;           // b already covers a's first instant
                // Enumerating b's starts up to e0 also catches a weekly b whose first start falls
                // inside a.
                foreach (DateTime t in OccurrenceStarts(b, e0))
                    if (t >= s0 && t < e0) return true;                  // b begins while a is running
            }
            return false;
        }

        static IEnumerable<DateTime> OccurrenceStarts(EventPageWindow w, DateTime until)
        {
            if (!w.RepeatWeekly) { yield return w.Start; yield break; }
            for (DateTime s = w.Start; s <= until; s = s.AddDays(7)) yield return s;
        }

        /// <summary>Countdown text in h:mm:ss, with d days ahead of it once there is more than a day.</summary>
        public static string CountdownText(TimeSpan left)
        {
            // A deadline that has already passed shows as zero, never negative.
            if (left < TimeSpan.Zero) left = TimeSpan.Zero;
            // Seconds round up, so 0.2 s left shows 0:00:01 and the display reaches 0:00:00 only
            // at the end.
            long whole = (long)Math.Ceiling(left.TotalSeconds);
            // Example: 90061 seconds gives 1 day, rest 3661, shown as "1d 1:01:01".
            long days = whole / 86400;
            long rest = whole % 86400;
            string clock = (rest / 3600).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + ":" + (rest % 3600 / 60).ToString("00") + ":" + (rest % 60).ToString("00");
            return days > 0 ? days.ToString(System.Globalization.CultureInfo.InvariantCulture) + "d " + clock : clock;
        }

        /// <summary>Human text for one window as it was entered.</summary>
        public static string Describe(EventPageWindow w)
        {
            if (w == null) return "";
            var c = System.Globalization.CultureInfo.InvariantCulture;
            string a = w.RepeatWeekly
                ? "every " + w.Start.ToString("dddd", c) + " " + w.Start.ToString("h:mm:ss tt", c)
                : w.Start.ToString("ddd MM/dd/yyyy h:mm:ss tt", c);
            // An end on the same calendar day prints as a time only. Otherwise it prints with a
            // weekday for weekly windows or a full date for one-off windows.
            string b = w.End.Date == w.Start.Date
                ? w.End.ToString("h:mm:ss tt", c)
                : (w.RepeatWeekly ? w.End.ToString("dddd", c) + " " + w.End.ToString("h:mm:ss tt", c)
                                  : w.End.ToString("ddd MM/dd/yyyy h:mm:ss tt", c));
            return a + " to " + b;
        }

        /// <summary>Check a page name the way the dialog will accept it. Regular is reserved
        /// for the everyday programme; names are unique so a card can be looked up by name.</summary>
        public static string ValidName(string name, IEnumerable<EventPage> pages, EventPage self, out string problem)
        {
            problem = null;
            string n = (name ?? "").Trim();
            if (n.Length == 0) { problem = "Type a name for the page."; return null; }
            // The name is cut to 40 characters before the reserved and duplicate checks, so those
            // checks see the stored form.
            if (n.Length > 40) n = n.Substring(0, 40).Trim();
            if (IsRegular(n)) { problem = "\"" + RegularName + "\" is the name of the everyday page. Choose another name."; return null; }
            // The page being edited is excluded by reference, so renaming it to its own name is
            // accepted.
            if ((pages ?? Enumerable.Empty<EventPage>()).Any(p => p != null && !ReferenceEquals(p, self)
                && string.Equals(p.Name.Trim(), n, StringComparison.OrdinalIgnoreCase)))
            { problem = "There is already a page named \"" + n + "\"."; return null; }
            return n;
        }
    }

    /// <summary>
    /// One airing of the day's rundown: when it runs, on which page, and what it plays.
    /// </summary>
    public sealed class RundownLine
    {
        public DateTime Time;
        public string TimeText = "";
        public string Name = "";
        public string Group = "";
        public string Page = "";   // always the concrete page; Regular for everyday events
        public string File = "";   // what is played, where that is meaningful
        public string Length = ""; // track length for audio files; blank when unknowable
        public ScheduleEvent Event; // the event itself
    }

    public static class ScheduleRundown
    {
        // Day membership exactly as ScheduleDisplay judges a single occurrence.
        static bool DayAllowed(ScheduleEvent e, DateTime day)
        {
            return (e.Days ?? "").IndexOf(day.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture),
                StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The enabled, printable events for that date and the named page, in time order.</summary>
        public static List<RundownLine> ForDay(IEnumerable<ScheduleEvent> events, IEnumerable<EventPage> pages,
            DateTime day, bool pagesOn, Func<string, string> lengthOf = null)
        {
            day = day.Date;
            List<EventPage> pageList = pagesOn ? (pages ?? Enumerable.Empty<EventPage>()).ToList() : new List<EventPage>();
            // An event is listed at t only if it runs on that date and its page is the one in
            // force at t. With pages off, pageList is empty, so only Regular matches.
            Func<ScheduleEvent, DateTime, bool> belongs = (ScheduleEvent e, DateTime t) =>
                e.RunsOnDate(t) && EventPagePlanner.SamePage(e.Page, EventPagePlanner.ActivePageAt(pageList, t));

            List<RundownLine> rows = new List<RundownLine>();
            foreach (ScheduleEvent e in events ?? Enumerable.Empty<ScheduleEvent>())
            {
                if (e == null || !e.Enabled || !e.IncludeInPrint) continue;
                // With pages off, events that belong to named pages are dropped outright.
                if (!pagesOn && !EventPagePlanner.IsRegular(e.Page)) continue;
                string action = string.IsNullOrWhiteSpace(e.Action) ? "Play Audio" : e.Action;
                if (e.RepeatMinutes > 0)
                {
                    // One line, at its start time.
                    DateTime start = day.Add(e.StartTime.TimeOfDay);
                    bool any = false;
                    // A repeating event gets a single line if any repeat slot in the day, from its
                    // start time on, belongs to its page. The step is at least one minute, so the
                    // loop always ends.
                    for (DateTime t = start; t < day.AddDays(1); t = t.AddMinutes(Math.Max(1, e.RepeatMinutes)))
                        if (belongs(e, t)) { any = true; break; }
                    if (any) rows.Add(Line(e, start, start.ToString("h:mm:ss tt",
                        System.Globalization.CultureInfo.InvariantCulture) + " · every " + e.RepeatMinutes + " min", action, lengthOf));
                    continue;
                }
                // Day-of-week filtering applies only to non-repeating events. Repeating ones rely
                // on RunsOnDate inside belongs.
                if (!DayAllowed(e, day)) continue;
                List<DateTime> times = new List<DateTime>();
                List<int> hours = ScheduleDisplay.HourList(e.Hours);
                // Connection Transfer always uses its start time, even when hours are set.
                if (action != "Connection Transfer" && hours.Count > 0)
                    times.AddRange(hours.Select(h => { DateTime t = day.AddHours(h); t = t.AddMinutes(e.Minute); return t.AddSeconds(e.Second); }));
                else
                    times.Add(day.Add(e.StartTime.TimeOfDay));
                foreach (DateTime t in times)
                {
                    if (!belongs(e, t)) continue;
                    string text = t.ToString("h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    if (action == "Connection Transfer")
                        text += " → " + e.ConnectionReconnectTime.ToString("h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    rows.Add(Line(e, t, text, action, lengthOf));
                }
            }
            // Rows at the same time are ordered by name, ignoring case, so the printout order
            // stays stable.
            return rows.OrderBy(x => x.Time).ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        static RundownLine Line(ScheduleEvent e, DateTime t, string timeText, string action, Func<string, string> lengthOf)
        {
            string file;
            switch (action)
            {
                case "Play Audio": case "Import Playlist": case "Run Program": case "Run BAT File":
                    file = FileName(e.FilePath); break;
                case "Play Random File from Folder":
                    file = "Random from " + FileName(e.FilePath); break;
                default:
                    file = action; break;
            }
            // Length is looked up only for Play Audio. A null from lengthOf becomes blank.
            string length = action == "Play Audio" && lengthOf != null ? (lengthOf(e.FilePath) ?? "") : "";
            return new RundownLine { Time = t, TimeText = timeText, Name = e.Name ?? "", Group = e.Group ?? "",
                Page = EventPagePlanner.IsRegular(e.Page) ? RundownRegular : e.Page, File = file, Length = length, Event = e };
        }

        const string RundownRegular = "Regular";

        static string FileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "";
            // A trailing separator is trimmed so a folder path yields the folder's name. If the
            // path has no usable name or is invalid, the whole path is shown.
            try { string n = Path.GetFileName(path.TrimEnd('\\', '/')); return string.IsNullOrEmpty(n) ? path : n; } catch { return path; }
        }

        /// <summary>h:mm:ss, or m:ss under an hour.</summary>
        public static string LengthText(TimeSpan t)
        {
            // The hour count is not capped at 24, so 25 hours prints as 25:00:00.
            return t.TotalHours >= 1 ? ((int)t.TotalHours) + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00")
                                     : t.Minutes + ":" + t.Seconds.ToString("00");
        }
    }
}
