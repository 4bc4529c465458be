using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Media;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Drawing.Drawing2D;
using System.Reflection;
using NAudio.Wave;

namespace NorreZo
{
    // ------------------------------------------------------------
    // Pure, side-effect-free schedule rules.
    // ------------------------------------------------------------
    public static class ScheduleRules
    {
        static readonly string[] FileActions = new[] { "Play Audio", "Play Random File from Folder", "Import Playlist", "Run Program", "Run BAT File" };

        public static string ActionOf(ScheduleEvent e)
        {
            // An event with a blank or whitespace Action behaves as "Play Audio" in every rule
            // that calls this.
            if (!string.IsNullOrWhiteSpace(e?.Action)) return e.Action;
            return "Play Audio";
        }

        // Normalize a day list to a comparable key: lowercase, trimmed,
        // sorted, joined. "Mon,Wed" and " wed, mon" are equal.
        static string DaysKey(string days)
        {
            return string.Join(",", (days ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x => x.ToLowerInvariant()).OrderBy(x => x));
        }

        // Normalize a specific-hours list. " 6,14" and "14,6" are equal.
        // Unparseable or negative entries are dropped.
        static string HoursKey(string hours)
        {
            // Values of 24 and above are kept here, unlike HourList, so they still take part in
            // comparison.
            return string.Join(",", (hours ?? "").Split(',').Select(x => { int h; return int.TryParse(x.Trim(), out h) ? h : -1; }).Where(h => h >= 0).Distinct().OrderBy(h => h));
        }

        // Exact duplicate = same day, the start time, the action, and (for
        // file actions) the same file/folder. Same hour+minute+action but a
        // different file is not a dupe.
        // Returns null when there is no exact duplicate.
        public static ScheduleEvent FindDuplicate(IEnumerable<ScheduleEvent> events, ScheduleEvent e)
        {
            if (e == null || events == null) return null;
            string act = ActionOf(e);
            foreach (ScheduleEvent existing in events)
            {
                // Skipping the event itself lets an edited event be checked against a list that
                // already contains it.
                if (existing == null || object.ReferenceEquals(existing, e)) continue;
                if (!EventPagePlanner.SamePage(existing.Page, e.Page)) continue;
                if (!string.Equals(ActionOf(existing), act, StringComparison.OrdinalIgnoreCase)) continue;
                if (DaysKey(existing.Days) != DaysKey(e.Days)) continue;
                // Only these actions compare FilePath. Any other action with the same time counts
                // as a duplicate whatever its path.
                if (FileActions.Contains(act))
                {
                    // FilePath is the disambiguator for file actions.
                    if (!string.Equals((existing.FilePath ?? "").Trim(), (e.FilePath ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) continue;
                }
                // An event that repeats every 15 min and one that fires once at the same start are
                // never duplicates.
                if (existing.RepeatMinutes != e.RepeatMinutes) continue;
                string ha = HoursKey(existing.Hours);
                string hb = HoursKey(e.Hours);
                bool sameTime;
                // A transfer is only the same event when both the start and the reconnect time of
                // day match. The hour list, minute and second are not consulted for it.
                if (act == "Connection Transfer") sameTime = existing.StartTime.TimeOfDay == e.StartTime.TimeOfDay && existing.ConnectionReconnectTime.TimeOfDay == e.ConnectionReconnectTime.TimeOfDay;
                else if (hb.Length > 0 || ha.Length > 0) sameTime = ha == hb && existing.Minute == e.Minute && existing.Second == e.Second;
                else sameTime = (int)existing.StartTime.TimeOfDay.TotalSeconds == (int)e.StartTime.TimeOfDay.TotalSeconds;
                if (sameTime) return existing;
            }
            return null;
        }

        // The path an event needs to reach, or null if the action never
        // needs one. folder is true for the "Play Random File from Folder"
        // action, where the event points at a directory rather than a file.
        public static string RequiredPath(ScheduleEvent e, out bool folder)
        {
            folder = false;
            if (e == null) return null;
            string act = ActionOf(e);
            // Surrounding quotes are stripped as well as whitespace, so a quoted pasted path still
            // resolves.
            string fp = (e.FilePath ?? "").Trim().Trim('"');
            if (fp.Length == 0) return null;
            if (act == "Play Random File from Folder") { folder = true; return fp; }
            // "Run Program" returns null even when it has a FilePath, so it is never path-checked
            // here.
            if (act == "Play Audio" || act == "Import Playlist" || act == "Run BAT File") return fp;
            return null;
        }
    }

    // ------------------------------------------------------------
    // Advertiser play report (plays log -> client totals).
    // Pure logic so it's directly testable.
    // ------------------------------------------------------------
    public sealed class AdTotalRow
    {
        public string Client { get; set; }
        public string Period { get; set; }          // TOTAL / Week of / Day
        public string Date { get; set; }
        public int Plays { get; set; }
    }

    public static class AdReportTotals
    {
        // Monday-start week.
        public static DateTime WeekStart(DateTime d)
        {
            // Sunday (0) steps back 6 days and Wednesday (3) steps back 2, so weeks always begin
            // on Monday.
            int back = ((int)d.DayOfWeek + 6) % 7; // Monday = 0
            return d.Date.AddDays(-back);
        }

        // Totals grouped case-insensitively by client: one TOTAL row with
        // the first-to-last date range, then a count row for each week with
        // plays (oldest week first), then one per day. Client order is
        // alphabetical.
        public static List<AdTotalRow> Compute(IEnumerable<AdPlayRecord> records)
        {
            List<AdTotalRow> rows = new List<AdTotalRow>();
            var list = (records ?? Enumerable.Empty<AdPlayRecord>()).Where(r => r != null);
            // Grouping trims the name and ignores case, so "Acme" and " acme" are totalled
            // together.
            var clients = list.GroupBy(r => (r.Client ?? "").Trim(), StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase);
            foreach (var g in clients)
            {
                var rs = g.ToList();
                // The label shows the spelling of the first record in the group, untrimmed, not
                // the trimmed key.
                string client = rs[0].Client ?? "";
                // The date range uses an en dash. A single play gives the same date on both sides.
                rows.Add(new AdTotalRow { Client = client, Period = "TOTAL", Date = rs.Min(x => x.PlayedAt).ToString("MM/dd/yyyy") + " \u2013 " + rs.Max(x => x.PlayedAt).ToString("MM/dd/yyyy"), Plays = rs.Count });
                foreach (var wk in rs.GroupBy(r => WeekStart(r.PlayedAt)).OrderBy(w => w.Key))
                    rows.Add(new AdTotalRow { Client = client, Period = "Week of", Date = wk.Key.ToString("MM/dd/yyyy"), Plays = wk.Count() });
                foreach (var d in rs.GroupBy(r => r.PlayedAt.Date).OrderBy(dd => dd.Key))
                    rows.Add(new AdTotalRow { Client = client, Period = "Day", Date = d.Key.ToString("ddd MM/dd/yyyy"), Plays = d.Count() });
            }
            return rows;
        }

        public static string SafeFilePart(string text)
        {
            // Only ASCII letters, digits, space, underscore and hyphen survive. A name made only
            // of other characters falls back to "Client".
            string safe = System.Text.RegularExpressions.Regex.Replace((text ?? "").Trim(), "[^A-Za-z0-9 _-]", "");
            safe = safe.Trim().Replace(' ', '_');
            if (safe.Length == 0) safe = "Client";
            // Truncation happens after the fallback, so the result is always 1 to 60 characters.
            if (safe.Length > 60) safe = safe.Substring(0, 60);
            return safe;
        }
    }

    // ------------------------------------------------------------
    // Scheduled Events screen: grid display formatting.
    // Pure helpers so the grid cells and the group colors are
    // unit-testable.
    // ------------------------------------------------------------
    public static class ScheduleDisplay
    {
        static readonly Color[] Palette = new[]
        {
            Color.FromArgb(59, 130, 246),  Color.FromArgb(234, 179, 8),  Color.FromArgb(34, 197, 94),
            Color.FromArgb(236, 72, 153),  Color.FromArgb(249, 115, 22), Color.FromArgb(168, 85, 247),
            Color.FromArgb(20, 184, 166),  Color.FromArgb(239, 68, 68),  Color.FromArgb(132, 204, 22),
            Color.FromArgb(14, 165, 233),  Color.FromArgb(217, 70, 239), Color.FromArgb(245, 158, 11),
        };

        // Event row divider, picked by the background's luma:
        // light on dark backgrounds, dark on light ones.
        public static Color DividerColor(Color back)
        {
            // Rec. 601 weights are used, so a pure green (0,255,0) has luma 0.587 and gets the
            // dark divider.
            double luma = (0.299 * back.R + 0.587 * back.G + 0.114 * back.B) / 255.0;
            return luma < 0.5 ? Color.FromArgb(225, 230, 238) : Color.FromArgb(45, 50, 60);
        }

        /// <summary>
        /// Callers get exactly one of two labels. "Wait for song" is shown for every non-interrupt
        /// event.
        /// </summary>
        public static string ModeText(bool interrupt) { return interrupt ? "Interrupt" : "Wait for song"; }

        public static string TimeText(int hour, int minute, int second)
        {
            // Building from Today means an hour of 24 or more would roll into the next day and
            // print as an early-morning time.
            DateTime t = DateTime.Today.AddHours(hour).AddMinutes(minute).AddSeconds(second);
            return t.ToString("h:mm:ss tt");
        }

        // Valid specific hours only (0-23), de-duplicated, 24-hour ordered.
        public static List<int> HourList(string hours)
        {
            return (hours ?? "").Split(',').Select(x => { int v; return int.TryParse(x.Trim(), out v) ? v : -1; }).Where(h => h >= 0 && h < 24).Distinct().OrderBy(h => h).ToList();
        }

        // What the Start Time column shows. A "Connection Transfer" event is
        // shown as "start -> transfer" using ConnectionReconnectTime.
        public static string StartText(ScheduleEvent e)
        {
            if (e == null) return "";
            string act = ScheduleRules.ActionOf(e);
            string when = e.StartTime.ToString("h:mm:ss tt");
            if (act == "Connection Transfer") return when + " \u2192 " + e.ConnectionReconnectTime.ToString("h:mm:ss tt");
            // Repeating events show the repeat interval, and any specific hours are not listed.
            if (e.RepeatMinutes > 0) return "from " + when + ", every " + e.RepeatMinutes + " min";
            List<int> hs = HourList(e.Hours);
            if (hs.Count == 0) return when;
            return string.Join(" · ", hs.Select(h => TimeText(h, e.Minute, e.Second)));
        }

        // First fire of a specific "Hours" schedule, in seconds since midnight.
        // Schedules without specific hours, or with RepeatMinutes, use StartTime.
        public static int FirstRunSeconds(ScheduleEvent e)
        {
            List<int> hs = HourList(e?.Hours);
            // Null events sort after every real one.
            if (e == null) return int.MaxValue;
            // For hours "14,6" at minute 30, the first run is 6*3600+30*60 = 23400 seconds.
            if (hs.Count > 0 && e.RepeatMinutes <= 0) return hs[0] * 3600 + e.Minute * 60 + e.Second;
            return (int)e.StartTime.TimeOfDay.TotalSeconds;
        }

        // Stable per-group color: same group name -> same color, always.
        public static Color GroupColor(string group)
        {
            // Trimming and upper-casing first means " news" and "NEWS" share a color.
            string key = (group ?? "").Trim().ToUpperInvariant();
            int h = 17;
            // The multiply wraps on overflow (unchecked by default), so long names stay cheap to
            // hash. The same key always lands on the same index. For example, "AB" gives
            // 17*31+65=592, then 592*31+66=18418, and 18418 % 12 = 10.
            foreach (char c in key) h = h * 31 + c;
            // Masking clears the sign bit, so a wrapped negative hash still gives an index from 0
            // to Palette.Length-1.
            return Palette[(h & 0x7FFFFFFF) % Palette.Length];
        }
    }

    // ------------------------------------------------------------
    // Settings tab color language, one base color per group.
    // ------------------------------------------------------------
    public static class SettingsLook
    {
        public static Color GroupBase(string group)
        {
            // The match is exact and case-sensitive. Any other group name gets neutral gray.
            switch (group)
            {
                case "START HERE": return Color.FromArgb(217, 160, 20);
                case "ON AIR": return Color.FromArgb(214, 48, 49);
                case "SOUND": return Color.FromArgb(142, 68, 173);
                case "AUTOMATION": return Color.FromArgb(0, 150, 136);
                case "BUSINESS": return Color.FromArgb(39, 160, 70);
                case "LOOK & FEEL": return Color.FromArgb(230, 110, 30);
                case "SAFETY & HELP": return Color.FromArgb(41, 128, 214);
                default: return Color.FromArgb(128, 128, 128);
            }
        }

        // Dark themes lift the base color toward white; light themes ground it
        // toward black.
        public static Color ForPanel(Color baseColor, Color panel)
        {
            // On a dark panel, ON AIR (214,48,49) moves 30% toward white and becomes
            // (226,110,111). On a light panel, colors move only 12% toward black.
            double luma = (0.299 * panel.R + 0.587 * panel.G + 0.114 * panel.B) / 255.0;
            Color mix = luma < 0.5 ? Color.White : Color.Black;
            double amount = luma < 0.5 ? 0.30 : 0.12;
            int r = (int)Math.Round(baseColor.R + (mix.R - baseColor.R) * amount);
            int gr = (int)Math.Round(baseColor.G + (mix.G - baseColor.G) * amount);
            int b = (int)Math.Round(baseColor.B + (mix.B - baseColor.B) * amount);
            return Color.FromArgb(r, gr, b);
        }
    }

    // ------------------------------------------------------------
    // Settings "Reset to defaults" scope. Rebuilding the labels, color chips
    // and font previews is UI work and stays with the caller. What is decided
    // here is WHICH settings are reset.
    // ------------------------------------------------------------
    public static class SettingsReset
    {
        // Every preference the Settings tab resets.
        // Deliberately excludes Interface/OutputMode: those are hardware
        // choices, and clearing them would knock the app off the air.
        public static readonly string[] PreferenceFields = new[] {
            "Accent", "ThemeName", "ThemeAccent", "BrandingFontSize",
            "HeaderPanelOrder", "HeaderNavigationOrder", "HeaderNavigationColors",
            "PlaylistFontSize", "CartFontSize",
            "PlaylistColumnWidths", "PlaylistColumnDisplayIndexes", "PlaylistSplitterDistance",
            "PlaylistSplitterRatio",
            "PlaylistHiddenColumns",
            "ScheduleColumnWidths", "ScheduleHiddenColumns", "ScheduleSortColumn", "ScheduleSortDescending",
            "DeckBlockOrder", "DeckLayoutLocked", "ShowHeaderLogo", "HeaderLogoRight",
            "ClockShowsHourRemaining", "HeaderClockOffsetHours", "CrossfadeSeconds", "Repeat",
            "GoLiveOnStartup", "PlayPlaylistOnStartup", "ShufflePlaylistOnStartup",
            "ShuffleSeparatedOnStartup", "ArtistSeparationMinutes", "CrossfadeOnStartup",
            "RepeatOnStartup", "AutoDuckLevelIndex", "MicBedVolumePercent", "EventsAutoOnEnabled",
            "EventsAutoOnMinutes", "SilenceDetectorEnabled", "SilenceThresholdDb",
            "SilenceDelaySeconds", "SilenceRecoveryAction", "WatchdogEnabled",
            "CpuAlertsDisabled", "CpuAlertModerate", "CpuAlertElevated",
            "CpuAlertHigh", "CpuAlertVeryHigh", "CpuAlertCritical",
            "CpuAlertCooldownMinutes",
            "EqualizerOn", "EqualizerSetting", "EqualizerGains", "EqualizerOutputDb",
            "ShowNotesPrintPagePerNote", "SettingsShowAdvanced"
        };

        // Copies the defaults over the target field by field, returning how
        // many were applied. Fields missing from AppProfile are skipped.
        public static int Apply(AppProfile target)
        {
            if (target == null) return 0;
            AppProfile factory = new AppProfile();
            int applied = 0;
            foreach (string name in PreferenceFields)
            {
                // Fields are looked up by name as public instance fields. A property with that
                // name is not found and is skipped.
                FieldInfo f = typeof(AppProfile).GetField(name);
                if (f == null) continue;
                // Values come from a freshly constructed profile, so the defaults are whatever
                // AppProfile's initializers set.
                f.SetValue(target, f.GetValue(factory));
                applied++;
            }
            return applied;
        }
    }

    // ------------------------------------------------------------
    // Show Notes printing: printer selection.
    // ------------------------------------------------------------
    public static class ShowNotesPrinting
    {
        // A "printer" that really writes a file: PDF writers, XPS, OneNote,
        // fax, "Send to".
        public static bool IsFilePrinter(string name)
        {
            string n = (name ?? "").ToLowerInvariant();
            // Matching is by substring on the lower-cased name, so any printer whose name contains
            // "pdf" counts.
            return n.Contains("pdf") || n.Contains("xps") || n.Contains("onenote")
                || n.Contains("fax") || n.Contains("send to") || n.Contains("print to file");
        }

        // Pick the printer to PREFILL. The person can always change it. A
        // remembered choice that no longer exists falls through to the next
        // rule; nothing installed returns "".
        public static string PickPrinter(IList<string> installed, string remembered, string windowsDefault)
        {
            string Find(string n) { return installed.FirstOrDefault(x => string.Equals(x, n, StringComparison.OrdinalIgnoreCase)); }
            if (installed == null || installed.Count == 0) return "";
            // A remembered printer wins even if it is a file printer. The returned name takes its
            // casing from the installed list.
            if (!string.IsNullOrWhiteSpace(remembered) && Find(remembered) != null) return Find(remembered);
            if (!string.IsNullOrWhiteSpace(windowsDefault) && !IsFilePrinter(windowsDefault) && Find(windowsDefault) != null) return Find(windowsDefault);
            // Fallback order is the first real printer, then the Windows default even if it writes
            // a file, then whatever is installed first.
            return installed.FirstOrDefault(x => !IsFilePrinter(x)) ?? Find(windowsDefault) ?? installed[0];
        }
    }

    public static class ShowNotesOrder
    {
        public static int Move<T>(IList<T> list, int index, int delta)
        {
            if (list == null || index < 0 || index >= list.Count) return index;
            int to = index + delta;
            // A move that would go past either end is ignored and returns the original index. A
            // delta of 0 reinserts the item in place.
            if (to < 0 || to >= list.Count) return index;
            T item = list[index];
            list.RemoveAt(index);
            list.Insert(to, item);
            return to;
        }

        public static readonly string[] Fonts = new[] { "Segoe UI", "Arial", "Calibri", "Georgia", "Times New Roman", "Verdana", "Tahoma", "Consolas" };
        public static readonly int[] Sizes = new[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36 };
    }

    public static class ShowPlaylistMath
    {
        // The scheduled items queued directly after the current one. Walking
        // stops at the first item that is not scheduled.
        public static List<Track> WaitingScheduled(IList<Track> list, int current)
        {
            var w = new List<Track>();
            // A current of -1 means nothing is playing yet, so walking starts at item 0.
            if (list == null || current < -1) return w;
            // Stops at a null entry too, not only at an unscheduled one.
            for (int i = current + 1; i < list.Count && list[i] != null && list[i].IsScheduled; i++) w.Add(list[i]);
            return w;
        }

        // Same playlist? Compares by file path rather than reference: each
        // path counted once, 80% overlap counts as the same list (a reorder or one
        // song swapped is still the same mix).
        public static bool SameList(IList<Track> a, IList<Track> b)
        {
            if (a == null || b == null || a.Count == 0 || b.Count == 0) return false;
            var pool = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Paths are counted as a multiset, so a song listed twice must appear twice in b to
            // match twice. A null track or path counts as "".
            foreach (var t in a) { string k = t?.FilePath ?? ""; int n; pool[k] = pool.TryGetValue(k, out n) ? n + 1 : 1; }
            int overlap = 0;
            foreach (var t in b)
            {
                string k = t?.FilePath ?? ""; int n;
                if (pool.TryGetValue(k, out n) && n > 0) { overlap++; pool[k] = n - 1; }
            }
            // The threshold uses the longer list. For 10 against 10, 8 shared paths match. For 10
            // against 12, 10 are needed (9.6 rounded up).
            return overlap >= 0.8 * Math.Max(a.Count, b.Count);
        }

        // Startup lands on the last item played. A saved position past the end
        // wraps to the start with repeat, otherwise stays on the last item.
        public static int ResumeIndex(int savedIndex, int count, bool repeat)
        {
            if (count <= 0) return -1;
            // A negative saved position starts at the top. An empty list always gives -1.
            if (savedIndex < 0) return 0;
            if (savedIndex >= count) return repeat ? 0 : count - 1;
            return savedIndex;
        }

        // Elapsed clock as minutes:seconds, never negative.
        public static string Clock(TimeSpan t)
        {
            if (t < TimeSpan.Zero) t = TimeSpan.Zero;
            // Minutes do not wrap at the hour, so 75 min 5 s prints "75:05".
            return ((int)t.TotalMinutes).ToString() + ":" + t.Seconds.ToString("00");
        }
    }

    public static class StreamMetadataText
    {
        // Now-playing text for stream metadata. Scheduled items report only
        // the filename-derived title; everything else keeps the Track's own
        // display string.
        public static string For(Track t)
        {
            if (t == null) return "";
            if (!t.IsScheduled) return t.Display;
            string title = "";
            // GetFileNameWithoutExtension can throw on illegal path characters. The title then
            // stays empty and Display is used.
            try { title = Path.GetFileNameWithoutExtension(t.FilePath ?? "") ?? ""; } catch { }
            title = title.Trim();
            return title.Length > 0 ? title : t.Display;
        }
    }

    // ------------------------------------------------------------
    // Theme and accent choices. Pure data, so the retired-theme mapping
    // can be unit tested.
    // ------------------------------------------------------------
    public static class ThemeChoices
    {
        public const string WindowsClassic = "Windows Classic";

        public static readonly string[] All = new[] {
            ThemeChoices.WindowsClassic, "BrabeRix Studio", "BrabeRix Light", "True Black",
            "Deep Navy", "Steel Gray", "Broadcast Light"
        };
        public static readonly string[] Accents = new[] { "Blue", "Green", "Purple", "Orange", "Cyan", "Red", "Bronze" };

        public static bool TryAccent(string name, out Color color)
        {
            switch ((name ?? "").Trim().ToLowerInvariant())
            {
                // The accent keys are matched trimmed and lower-cased, so " Blue" is accepted.
                // Unknown names give Color.Empty and false.
                case "blue": color = Color.FromArgb(59, 130, 246); return true;
                case "green": color = Color.FromArgb(34, 197, 94); return true;
                case "purple": color = Color.FromArgb(168, 85, 247); return true;
                case "orange": color = Color.FromArgb(249, 115, 22); return true;
                case "cyan": color = Color.FromArgb(34, 211, 238); return true;
                case "red": color = Color.FromArgb(239, 68, 68); return true;
                case "bronze": color = Color.FromArgb(217, 119, 6); return true;
                default: color = Color.Empty; return false;
            }
        }

        // Retired theme names, mapped to a surviving theme plus the accent
        // that carries most of the old look. False = not a retired value.
        public static bool Retired(string old, out string theme, out string accent)
        {
            // When the name is not retired, theme echoes the input unchanged and accent stays "".
            theme = old;
            accent = "";
            switch (old ?? "")
            {
                // Midnight maps with no accent, so the accent already in use is kept.
                case "Midnight": theme = "True Black"; return true;
                case "Ocean Blue": theme = "Deep Navy"; accent = "Blue"; return true;
                case "Studio Green": theme = "BrabeRix Studio"; accent = "Green"; return true;
                case "Red Alert": theme = "BrabeRix Studio"; accent = "Red"; return true;
                case "Purple Night": theme = "Deep Navy"; accent = "Purple"; return true;
                // Both retired Broadcast themes fall through to the same mapping.
                case "Broadcast Yellow":
                case "Broadcast Orange": theme = "BrabeRix Studio"; accent = "Orange"; return true;
                case "Electric Cyan": theme = "True Black"; accent = "Cyan"; return true;
                case "Burgundy": theme = "BrabeRix Studio"; accent = "Red"; return true;
                case "Bronze": theme = "Steel Gray"; accent = "Bronze"; return true;
            }
            return false;
        }
    }

    // ------------------------------------------------------------
    // Timer freeze/thaw math. Pure so it's testable.
    // ------------------------------------------------------------
    public static class TimerFreezeMath
    {
        // Whole seconds left on a countdown that was SET to setSeconds,
        // STARTED at 'started', observed at 'now'.
        public static int Remaining(int setSeconds, DateTime started, DateTime now)
        {
            // The cast truncates the elapsed seconds. The result goes below zero once the
            // countdown has run past its set time.
            return setSeconds - (int)(now - started).TotalSeconds;
        }

        // What to set the start time to on thaw, so the countdown resumes
        // from exactly the frozen remaining value. Returns the new "start".
        public static DateTime ResumeStart(int setSeconds, int remaining, DateTime now)
        {
            // With 300 set and 120 remaining, the start moves to now minus 180 s, so
            // Remaining(300, start, now) returns 120 again.
            return now.AddSeconds(-(setSeconds - remaining));
        }
    }

    // ------------------------------------------------------------
    // Mic Bed math. Pure so the duck/bed behavior is testable without a mixer.
    // ------------------------------------------------------------
    public static class MicBedMath
    {
        // The cart/playlist volume actually applied, given the master level and
        // whether the mic is live. A bed runs at its own % and never ducks;
        // everything else ducks by duckPercent while the mic is live.
        public static float CartLevel(float master, int duckPercent, bool micLive, bool isMicBed, int bedPercent)
        {
            // Master is clamped to 0..1 and both percents to 0..100, so out-of-range settings
            // cannot boost or invert the level.
            master = Math.Max(0f, Math.Min(1f, master));
            // A bed ignores micLive: master 0.8 with a bed at 50 plays at 0.4, whether the mic is
            // live or not.
            if (isMicBed) return master * Math.Max(0, Math.Min(100, bedPercent)) / 100f;
            if (!micLive) return master;
            // With master 0.8, 25% duck and the mic live, the level is 0.8*0.75 = 0.6. A 100% duck
            // gives silence.
            return master * (1f - Math.Max(0, Math.Min(100, duckPercent)) / 100f);
        }
    }
}
