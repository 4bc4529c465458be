/*
 * Turns a day's ordered log lines, ad play records and per-encoder history into one report string,
 * with sections for playback, streaming, ads and supervision. Build scans the entries several
 * times, once per concern, and matches each message by a case-insensitive prefix. Startups and
 * OffAirPeriods are small state machines that depend on the entries staying in log order, and
 * Build uses their results. Each entry key is expected to be an hh:mm:ss time of day. When a key
 * does not parse, the time-based parts skip that entry, while the plain listings still show it.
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
    /// Builds the end-of-day plain-text report from one pass over the day's log: what played,
    /// what was skipped, when the stream went off air, whether the watchdog restarted and
    /// what the silence detector did. The report's file name is
    /// BrabeRix_Summary_yyyy-MM-dd.txt.
    /// </summary>
    public static class DailySummary
    {
        /// <summary>
        /// Matches h:mm:ss with an optional fraction, e.g. "duration=0:03:45.120", which later
        /// parses to 3 minutes 45.12 seconds of music time.
        /// </summary>
        static readonly Regex DurationField = new Regex("duration=(?<d>\\d+:\\d\\d:\\d\\d(\\.\\d+)?)", RegexOptions.Compiled);
        /// <summary>
        /// The lazy capture stops at the first "; duration=", so a file name is found only when a
        /// duration field follows it.
        /// </summary>
        static readonly Regex FileField = new Regex("; file=(?<f>.+?); duration=", RegexOptions.Compiled);
        /// <summary>
        /// A title is captured only when a "; file=" field follows it; otherwise Build falls back
        /// to the file name.
        /// </summary>
        static readonly Regex TitleField = new Regex("; title=(?<t>.+?); file=", RegexOptions.Compiled);

        static bool Starts(string s, string prefix)
        {
            // Every message test in this class goes through this ordinal, case-insensitive prefix
            // check, so a message with leading spaces does not match.
            return s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        static string After(string s, string prefix)
        {
            // Callers have already checked the prefix with Starts, so it cuts blindly; a line that
            // is exactly the prefix gives "".
            return s.Length > prefix.Length ? s.Substring(prefix.Length).Trim() : "";
        }

        // A log line may carry extra fields after " | " ("| last watchdog: ...").
        static string FirstPart(string s)
        {
            int cut = s.IndexOf(" | ", StringComparison.Ordinal);
            // Cuts at the first " | " only, e.g. "X done | last watchdog: ..." gives "X done"; a
            // line without the separator is just trimmed.
            return (cut >= 0 ? s.Substring(0, cut) : s).Trim();
        }

        static TimeSpan? Clock(string time)
        {
            TimeSpan span;
            // Accepts only the exact hh:mm:ss form and turns null into "" first; any other key
            // gives null, and the callers then skip that entry.
            return TimeSpan.TryParseExact((time ?? "").Trim(), @"hh\:mm\:ss", CultureInfo.InvariantCulture, out span) ? span : (TimeSpan?)null;
        }

        // entries: the day's log lines (key = time of day, value = the rest), in order.
        // ads: ad plays (only those of the day are used). encoders: the day's per-encoder connection history.
        public static string Build(DateTime day, string station, string version,
            IList<KeyValuePair<string, string>> entries,
            IEnumerable<AdPlayRecord> ads,
            IList<DailySummaryEncoder> encoders,
            bool logFound)
        {
            var inv = CultureInfo.InvariantCulture;
            // A null list becomes empty so the loops and Count calls below still run; ads and
            // encoders get their own null checks further down.
            entries = entries ?? new List<KeyValuePair<string, string>>();
            var sb = new StringBuilder();
            sb.AppendLine("BRABERIX DAILY STATION SUMMARY");
            sb.AppendLine("Day: " + day.ToString("dddd, MMMM d, yyyy", inv));
            if (!string.IsNullOrWhiteSpace(station)) sb.AppendLine("Station: " + station.Trim());
            // Stamps the time the report was made (local clock), not the day it covers.
            sb.AppendLine("Made by BrabeRix " + version + " on " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", inv));
            if (!logFound)
                sb.AppendLine("NOTE: no daily log file was found for this day, so only the ad report and connection history are summarized.");
            sb.AppendLine();

            // ----- playback -----
            int songsPlayed = 0;
            // Starts flagged scheduled=True are counted here and then left out of the song count,
            // distinct files, repeats and music time.
            int scheduledStarts = 0;
            TimeSpan musicTime = TimeSpan.Zero;
            var uniqueFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var triggered = new List<string>();
            var expired = new List<string>();
            var cancelled = new List<string>();
            var missingEvents = new List<string>();
            var badTracks = new List<string>();
            var eventPages = new List<string>();

            foreach (var row in entries)
            {
                // A null value is treated as "" so that Starts and IndexOf never see null.
                string v = row.Value ?? "";
                if (Starts(v, "PLAYBACK START:"))
                {
                    if (v.IndexOf("scheduled=True", StringComparison.OrdinalIgnoreCase) >= 0) { scheduledStarts++; continue; }
                    songsPlayed++;
                    var file = FileField.Match(v); if (file.Success) uniqueFiles.Add(file.Groups["f"].Value);
                    var title = TitleField.Match(v);
                    // Repeats are keyed by the title, or else by the file name without extension;
                    // with neither, the play counts as a song but not toward repeats.
                    string key = title.Success ? title.Groups["t"].Value : (file.Success ? Path.GetFileNameWithoutExtension(file.Groups["f"].Value) : "");
                    if (key.Length > 0) { int n; counts[key] = counts.TryGetValue(key, out n) ? n + 1 : 1; }
                    var dur = DurationField.Match(v);
                    TimeSpan span;
                    // A malformed duration is skipped silently, so music time can be lower than
                    // the real airtime.
                    if (dur.Success && TimeSpan.TryParse(dur.Groups["d"].Value, inv, out span)) musicTime += span;
                }
                else if (Starts(v, "SCHEDULED EVENT TRIGGERED:")) triggered.Add(row.Key + "  " + FirstPart(After(v, "SCHEDULED EVENT TRIGGERED:")));
                else if (Starts(v, "SCHEDULED EVENT EXPIRED:")) expired.Add(row.Key + "  " + FirstPart(After(v, "SCHEDULED EVENT EXPIRED:")) + " (skipped: past its maximum wait)");
                else if (Starts(v, "SCHEDULED EVENT CANCELLED BY OPERATOR:")) cancelled.Add(row.Key + "  " + FirstPart(After(v, "SCHEDULED EVENT CANCELLED BY OPERATOR:")));
                else if (Starts(v, "SCHEDULED EVENT REMOVED AFTER RESTART:")) expired.Add(row.Key + "  " + FirstPart(After(v, "SCHEDULED EVENT REMOVED AFTER RESTART:")) + " (removed after a restart)");
                else if (Starts(v, "SCHEDULED EVENT INTERRUPTED BY SHUTDOWN:")) cancelled.Add(row.Key + "  " + FirstPart(After(v, "SCHEDULED EVENT INTERRUPTED BY SHUTDOWN:")) + " (cut off by a shutdown)");
                else if (Starts(v, "Scheduler missing file:") || Starts(v, "Scheduler missing folder:")) missingEvents.Add(row.Key + "  " + v.Trim());
                else if (Starts(v, "EVENT FILE MISSING:")) missingEvents.Add(row.Key + "  " + FirstPart(After(v, "EVENT FILE MISSING:")));
                else if (Starts(v, "BAD TRACK SKIPPED:")) badTracks.Add(row.Key + "  " + FirstPart(After(v, "BAD TRACK SKIPPED:")));
                else if (Starts(v, "EVENT PAGE:") && v.IndexOf("is active at start", StringComparison.OrdinalIgnoreCase) < 0) eventPages.Add(row.Key + "  " + After(v, "EVENT PAGE:"));
            }

            sb.AppendLine("PLAYBACK");
            sb.AppendLine("- Songs played: " + songsPlayed + " (" + uniqueFiles.Count + " different files), music time " + Hms(musicTime));
            sb.AppendLine("- Scheduled items played: " + scheduledStarts + "; scheduled events triggered: " + triggered.Count);
            // The repeats line is left out entirely when no play had a title or file, and it reads
            // "none" when nothing repeated.
            if (counts.Count > 0)
            {
                // Shows at most five titles, highest count first and ties in alphabetical order,
                // e.g. A x3 and B x3 come before C x2.
                var repeats = counts.Where(x => x.Value > 1).OrderByDescending(x => x.Value).ThenBy(x => x.Key).Take(5).ToList();
                sb.AppendLine("- Songs played more than once: " + (repeats.Count == 0 ? "none" : string.Join("; ", repeats.Select(x => x.Key + " x" + x.Value))));
            }
            AddList(sb, "Scheduled events skipped or removed", expired);
            AddList(sb, "Scheduled events cancelled or cut off", cancelled);
            // Distinct drops only lines whose time and text are both identical, such as the same
            // missing file reported twice in the same second.
            AddList(sb, "Missing event files", missingEvents.Distinct().ToList());
            AddList(sb, "Bad audio files skipped", badTracks);
            AddList(sb, "Event page changes", eventPages);
            sb.AppendLine();

            // ----- stream -----
            sb.AppendLine("STREAMING");
            // These counts scan the whole day, but they are printed only when a log file was
            // found.
            int drops = entries.Count(e => Starts(e.Value ?? "", "Encoder connection lost"));
            int reconnects = entries.Count(e => Starts(e.Value ?? "", "Encoder reconnected"));
            int failures = entries.Count(e => Starts(e.Value ?? "", "Encoder connection failed"));
            if (logFound) sb.AppendLine("- From the log: " + drops + " connection(s) lost, " + reconnects + " reconnected, " + failures + " failed connection attempt(s)");
            TimeSpan offAirTime;
            // OffAirPeriods runs even without a log (it then returns nothing), but its lines are
            // printed only under logFound.
            var offAir = OffAirPeriods(entries, out offAirTime);
            if (logFound)
            {
                sb.AppendLine("- Intentional disconnects (on purpose, not drops or downtime): " + (offAir.Count == 0 ? "none" : offAir.Count + " time(s), " + Hms(offAirTime) + " in all"));
                foreach (var line in offAir.Take(20)) sb.AppendLine("    " + line);
                if (offAir.Count > 0) sb.AppendLine("  (The uptime figures below count only the time a connection was wanted; the off-air time above is not in them.)");
            }
            if (encoders == null || encoders.Count == 0)
            {
                sb.AppendLine("- No connection history for this day (it is kept for 30 days).");
            }
            else
            {
                foreach (var e in encoders)
                {
                    // Uptime is wanted time minus down time, clamped to 0–100. For example, 3600 s
                    // monitored and 360 s down gives 90. Below the minimum monitored time a dash
                    // is shown instead of a percent.
                    string up = e.MonitoredSeconds < EncoderReliabilityMath.MinimumMonitoredSecondsForPercent ? "—" : EncoderReliabilityMath.PercentText(Math.Max(0, Math.Min(100, (e.MonitoredSeconds - Math.Min(e.DownSeconds, e.MonitoredSeconds)) * 100.0 / e.MonitoredSeconds)));
                    sb.AppendLine("- " + e.Name + ": on air " + EncoderReliabilityMath.Duration(e.MonitoredSeconds) + ", down " + EncoderReliabilityMath.Duration(e.DownSeconds) + ", drops " + e.Drops + ", reconnect attempts " + e.ReconnectAttempts + ", reconnected " + e.Reconnections + ", uptime " + up);
                }
            }
            sb.AppendLine();

            // ----- ads -----
            var played = (ads ?? Enumerable.Empty<AdPlayRecord>()).Where(a => a != null && a.PlayedAt.Date == day.Date).OrderBy(a => a.PlayedAt).ToList();
            sb.AppendLine("ADS");
            if (played.Count == 0) sb.AppendLine("- No ad plays.");
            else
            {
                int manualCount = played.Count(a => a.Manual);
                sb.AppendLine("- " + played.Count + " ad play(s)" + (manualCount > 0 ? ", " + manualCount + " of them added manually (marked \"manual\")" : ""));
                // Clients are grouped after trimming and without regard to case, and a blank
                // client becomes "(no client)". The group name takes the spelling of the first
                // play in time order.
                foreach (var group in played.GroupBy(a => (a.Client ?? "").Trim(), StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
                    sb.AppendLine("  " + (group.Key.Length == 0 ? "(no client)" : group.Key) + ": " + group.Count() + "  (" + string.Join(", ", group.Select(a => a.PlayedAt.ToString("h:mm tt", inv) + (a.Manual ? " manual" : ""))) + ")");
            }
            sb.AppendLine();

            // ----- supervision -----
            sb.AppendLine("RECORDINGS, MICROPHONE AND ALERTS");
            // Keeps only the file name of the text before the first '|'. e.Value cannot be null
            // here, because the Starts filter already rejected null as "".
            var recordings = entries.Where(e => Starts(e.Value ?? "", "Recording saved:")).Select(e => e.Key + "  " + Path.GetFileName(After(e.Value, "Recording saved:").Split('|')[0].Trim())).ToList();
            AddList(sb, "Recordings saved", recordings);
            int micOnCount = 0;
            TimeSpan micOn = TimeSpan.Zero;
            TimeSpan? micSince = null;
            foreach (var row in entries)
            {
                string v = row.Value ?? "";
                // Any of three connect messages opens a session, but only while none is open, so
                // repeated "on" lines are not counted twice.
                bool on = Starts(v, "Microphone live") || Starts(v, "Stable 1.1.7 microphone recorder connected") || v.IndexOf("microphone engine connected:", StringComparison.OrdinalIgnoreCase) >= 0;
                bool off = Starts(v, "Microphone disconnected");
                TimeSpan? clockTime = Clock(row.Key);
                // An "off" line with no open session, or a key that is not a valid time, changes
                // nothing.
                if (on && !micSince.HasValue && clockTime.HasValue) { micSince = clockTime; micOnCount++; }
                else if (off && micSince.HasValue && clockTime.HasValue) { micOn += clockTime.Value >= micSince.Value ? clockTime.Value - micSince.Value : TimeSpan.Zero; micSince = null; }
            }
            // A session still open at the end of the log is counted up to midnight; for example,
            // "on" at 22:30:00 adds 1:30:00.
            if (micSince.HasValue) micOn += TimeSpan.FromDays(1) - micSince.Value;
            sb.AppendLine("- Microphone: " + micOnCount + " time(s) on, " + Hms(micOn) + " in all");
            AddList(sb, "Silence detector actions", entries.Where(e => (e.Value ?? "").IndexOf("SILENCE DETECTOR -", StringComparison.OrdinalIgnoreCase) >= 0 || Starts(e.Value ?? "", "SUSTAINED SILENCE RECOVERY")).Select(e => e.Key + "  " + FirstPart(e.Value)).ToList());
            AddList(sb, "Playback stalls recovered by the watchdog", entries.Where(e => Starts(e.Value ?? "", "Playback heartbeat watchdog detected")).Select(e => e.Key).ToList());
            int unexpected;
            List<string> watchdogGaps;
            var startups = Startups(entries, out unexpected, out watchdogGaps);
            sb.AppendLine("- BrabeRix started " + startups.Count + " time(s)" + (unexpected > 0 ? "; " + unexpected + " of them unexpected (watchdog restart, crash, power cut or forced close)" : ""));
            foreach (var line in startups.Take(20)) sb.AppendLine("    " + line);
            // The status reads "unknown" only when there were no starts and no log. With a log but
            // no starts, the gap list is empty and it reads as running.
            sb.AppendLine("- Watchdog: " + (watchdogGaps.Count == 0 ? (startups.Count == 0 && !logFound ? "unknown" : "running after every start") : "NOT running after " + string.Join(", ", watchdogGaps)));
            AddList(sb, "Drive disconnects", entries.Where(e => Starts(e.Value ?? "", "DRIVE DISCONNECTED:") || Starts(e.Value ?? "", "DRIVE RECONNECTED:")).Select(e => e.Key + "  " + e.Value.Trim()).ToList());
            AddList(sb, "Backup playlist", entries.Where(e => Starts(e.Value ?? "", "BACKUP PLAYLIST ACTIVATED") || Starts(e.Value ?? "", "BACKUP PLAYLIST ENDED") || Starts(e.Value ?? "", "BACKUP PLAYLIST NOT USED")).Select(e => e.Key + "  " + FirstSentence(e.Value)).ToList());
            AddList(sb, "Log flood guard", entries.Where(e => Starts(e.Value ?? "", "LOG FLOOD GUARD:")).Select(e => e.Key + "  " + e.Value.Trim()).ToList());
            AddList(sb, "CPU alerts", entries.Where(e => Starts(e.Value ?? "", "CPU ALERT:") || Starts(e.Value ?? "", "CPU monitor warning:")).Select(e => e.Key + "  " + FirstPart(e.Value)).ToList());
            sb.AppendLine();
            sb.AppendLine("Suggested question for an AI: Review this day for problems (missing or skipped events, stream drops, unexpected restarts, repeats) and suggest what to check.");
            return sb.ToString();
        }

        // The summary wants the first sentence of a line only.
        static string FirstSentence(string s)
        {
            // Trims first, so leading spaces do not shift the cut.
            s = (s ?? "").Trim();
            int at = s.IndexOf(". ", StringComparison.Ordinal);
            // Cuts after the first ". " and keeps the period, e.g. "Backup playlist activated.
            // Reason x." gives "Backup playlist activated."; with at > 0 a line starting with ". "
            // is left whole.
            return at > 0 ? s.Substring(0, at + 1) : s;
        }

        // ----------------------------------------------------------------
        // Restart detection. Start/close lines alone are not enough: the
        // watchdog writes one RESTART history line with its reason moments before relaunching,
        // and a start shortly after that line is counted as a watchdog restart. A start after
        // another start with no close in between is counted as a crash, power cut or forced close.
        // ----------------------------------------------------------------
        public static List<string> Startups(IList<KeyValuePair<string, string>> entries, out int unexpected, out List<string> watchdogGaps)
        {
            // Returns one labelled line per APPLICATION START. unexpected counts the watchdog and
            // crash starts, and watchdogGaps lists starts that were not followed by a "Watchdog
            // started" line.
            var lines = new List<string>();
            watchdogGaps = new List<string>();
            unexpected = 0;
            bool previousRunInProgress = false;      // an earlier start had no close after it
            bool anyEvidenceShown = false;           // the log already held entries
            string lastClose = null;                 // the close of the most recent clean shutdown
            for (int i = 0; i < entries.Count; i++)
            {
                string v = entries[i].Value ?? "";
                // A close ends the current run and is remembered, so the next start is labelled
                // normal with the closing time.
                if (Starts(v, "APPLICATION CLOSE")) { previousRunInProgress = false; lastClose = entries[i].Key; continue; }
                // Any other line marks the log as already having entries, which matters for how
                // the first start is labelled.
                if (!Starts(v, "APPLICATION START")) { anyEvidenceShown = true; continue; }
                string history = "";
                bool watchdogStarted = false;
                // Looks ahead at most 60 entries, stopping at the next start or close, so history
                // and watchdog lines are linked only to their own run.
                for (int j = i + 1; j < entries.Count && j <= i + 60; j++)
                {
                    string w = entries[j].Value ?? "";
                    if (Starts(w, "APPLICATION START") || Starts(w, "APPLICATION CLOSE")) break;
                    if (Starts(w, "Last watchdog history:")) history = w;
                    if (Starts(w, "Watchdog started")) watchdogStarted = true;
                }
                bool watchdogAsked = false;
                // Takes the first RESTART record in the history line, reading its timestamp and
                // its Reason text up to the next '|'.
                var reason = Regex.Match(history, @"(?<d>\d{4}-\d\d-\d\d \d\d:\d\d:\d\d) \| RESTART \|.*?Reason=(?<r>[^|]+)");
                var started = Clock(entries[i].Key);
                if (reason.Success && started.HasValue)
                {
                    DateTime asked;
                    if (DateTime.TryParseExact(reason.Groups["d"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out asked))
                    {
                        // Only times of day are compared. For example, a restart at 14:02:10 and a
                        // start at 14:03:00 give 50 s, inside the −5 to 300 s window, so the start
                        // counts as a watchdog restart.
                        double seconds = (started.Value - asked.TimeOfDay).TotalSeconds;
                        watchdogAsked = seconds >= -5 && seconds <= 300;
                    }
                }
                string kind;
                // Watchdog evidence takes precedence over a missing close, so such a start is not
                // also labelled a crash.
                if (watchdogAsked)
                {
                    unexpected++;
                    kind = "watchdog restart (" + reason.Groups["r"].Value.Trim().ToLowerInvariant() + ")";
                }
                else if (previousRunInProgress)
                {
                    unexpected++;   // no close and no watchdog plan: crash, power cut or forced close
                    kind = "after BrabeRix closed unexpectedly (crash, power cut or forced close)";
                }
                else if (lastClose != null) kind = "normal start (closed at " + lastClose + ")";
                else if (anyEvidenceShown) kind = "start";   // the log already held entries
                else kind = "first start of the day";
                lines.Add(entries[i].Key + "  " + kind);
                if (!watchdogStarted) watchdogGaps.Add(entries[i].Key + " start");
                // Each start opens a run; the next start then counts as unexpected unless a close
                // comes in between.
                previousRunInProgress = true;
                lastClose = null;
                anyEvidenceShown = true;
            }
            return lines;
        }

        // The off-air periods of the day, from the log alone: "All encoders disconnected" or
        // an application close to the next "Encoder accepted by server". Each one says
        // why it was an intentional disconnect, e.g. a scheduled off-air event.
        public static List<string> OffAirPeriods(IList<KeyValuePair<string, string>> entries, out TimeSpan total)
        {
            // Each period runs from the first disconnect or close until the next "Encoder accepted
            // by server" line. Later disconnects within an open period are ignored.
            var result = new List<string>();
            total = TimeSpan.Zero;
            TimeSpan? left = null;
            string leftWhy = "";
            string pendingEvent = "";
            TimeSpan? pendingAt = null;
            foreach (var entry in entries)
            {
                string v = entry.Value ?? "";
                TimeSpan? t = Clock(entry.Key);
                // Entries whose key is not a valid time are ignored entirely, including disconnect
                // triggers.
                if (!t.HasValue) continue;
                // This is checked before the off-air state, so a trigger is remembered even during
                // a period; the most recent one is kept.
                if (Starts(v, "SCHEDULED EVENT TRIGGERED:") && v.IndexOf("Action: Disconnect", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    pendingEvent = FirstPart(After(v, "SCHEDULED EVENT TRIGGERED:"));
                    pendingAt = t;
                }
                if (!left.HasValue)
                {
                    if (Starts(v, "All encoders disconnected") || Starts(v, "APPLICATION CLOSE"))
                    {
                        left = t;
                        int intent = v.IndexOf("(intentional: ", StringComparison.OrdinalIgnoreCase);
                        // Labels the reason in order of precedence: an application close first,
                        // then an "(intentional: x)" note giving "intentional: x", then a
                        // disconnect trigger within the last 5 s, and otherwise the operator.
                        leftWhy = Starts(v, "APPLICATION CLOSE") ? "intentional: BrabeRix closed"
                            : (intent >= 0 ? v.Substring(intent + 1, Math.Max(0, v.IndexOf(')', intent) - intent - 1))
                            : (pendingAt.HasValue && (t.Value - pendingAt.Value).TotalSeconds <= 5 ? "intentional: scheduled event " + pendingEvent
                            : "intentional: disconnected by the operator"));
                    }
                    continue;
                }
                if (Starts(v, "Encoder accepted by server"))
                {
                    // A reconnect time earlier than the disconnect gives zero instead of a
                    // negative gap.
                    TimeSpan gap = t.Value >= left.Value ? t.Value - left.Value : TimeSpan.Zero;
                    // Gaps under 30 s are dropped and the period is closed. For example, 10:00:00
                    // to 10:05:30 is listed as 0:05:30 and added to the total.
                    if (gap.TotalSeconds >= 30)
                    {
                        total += gap;
                        result.Add(left.Value.ToString(@"hh\:mm\:ss") + "–" + t.Value.ToString(@"hh\:mm\:ss") + "  (" + Hms(gap) + ")  " + leftWhy);
                    }
                    left = null;
                }
            }
            // A period still open at the end is listed without a duration and is not added to the
            // total.
            if (left.HasValue) result.Add(left.Value.ToString(@"hh\:mm\:ss") + "–end of log  " + leftWhy);
            return result;
        }

        static void AddList(StringBuilder sb, string title, IList<string> items, int max = 40)
        {
            // An empty list prints "none"; otherwise the count is printed, followed by up to max
            // items.
            sb.AppendLine("- " + title + ": " + (items.Count == 0 ? "none" : items.Count.ToString(CultureInfo.InvariantCulture)));
            foreach (var x in items.Take(max)) sb.AppendLine("    " + x);
            // For example, 45 items with the default 40 prints 40 lines followed by "… and 5
            // more".
            if (items.Count > max) sb.AppendLine("    … and " + (items.Count - max) + " more");
        }

        static string Hms(TimeSpan t)
        {
            // Hours are not wrapped at 24, so 26 h 5 min 3 s prints as 26:05:03.
            return ((int)t.TotalHours).ToString(CultureInfo.InvariantCulture) + ":" + t.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + t.Seconds.ToString("00", CultureInfo.InvariantCulture);
        }

        public static string FileName(DateTime day)
        {
            // The culture-invariant date keeps the name the same on any system locale, e.g.
            // BrabeRix_Summary_2024-03-09.txt for that day.
            return "BrabeRix_Summary_" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".txt";
        }
    }
}
