/*
 * Builds a plain-text encoder reliability report from snapshots the caller supplies, plus
 * diagnostic-log lines. Each ConnectionReportEncoder pairs one encoder's live status text with its
 * saved settings and reliability record. Build writes a header, then for each encoder a summary, a
 * daily history table and a problem-hour table, taking durations, downtime and uptime from
 * EncoderReliabilityMath. It then filters the log through IsEncoderLogLine, keeps the newest
 * matches and appends them. Null inputs become empty defaults, so a null encoder list or log still
 * gives a complete header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NorreZo
{
    // The plain-text encoder reliability report. Build() returns the whole report: station,
    // version, timestamp, per-encoder status, downtime, uptime, daily and hourly history, and the
    // encoder lines from the diagnostic log.
    public sealed class ConnectionReportEncoder
    {
        /// <summary>
        /// Written as given after "Status now:".
        /// </summary>
        public string Status = "";
        /// <summary>
        /// Blank or "—" leaves out the "(connected for ...)" suffix.
        /// </summary>
        public string ConnectedFor = "";
        public EncoderSettings Settings; // the saved encoder settings
        /// <summary>
        /// Build replaces a null record, like null Settings, with a new empty object, so its lines
        /// still print.
        /// </summary>
        public EncoderReliabilityRecord Record;
    }

    public static class ConnectionReport
    {
        // The log lines the report keeps.
        public static bool IsEncoderLogLine(string line)
        {
            // Blank or null lines are rejected before upper-casing. Upper-casing with the
            // invariant culture makes every match below case-insensitive.
            if (string.IsNullOrWhiteSpace(line)) return false;
            string u = line.ToUpperInvariant();
            // The exclusions run first, so a line that mentions an encoder and also the
            // microphone, mixer or mute is dropped.
            if (u.Contains("MICROPHONE") || u.Contains("MIXER") || u.Contains("MUTE")) return false;
            return u.Contains("ENCODER") || u.Contains("CONNECTION TRANSFER") ||
                u.Contains("GO LIVE") || u.Contains("CONNECTED TO ") || u.Contains("CONNECTION TIMED OUT") ||
                u.Contains("SCHEDULER ACTION: DISCONNECT") || u.Contains("SCHEDULER ACTION: LIVE TOGGLE") ||
                u.Contains("AUTOMATIC RECONNECTION") || u.Contains("CONNECTION RELIABILITY") ||
                // Planned-disconnect lines too, so the report shows what was marked planned.
                u.Contains("INTENTIONAL DISCONNECT") || u.Contains("ALL ENCODERS DISCONNECTED");
        }

        /// <param name="station">Station name; blank -> "(not set)".</param>
        /// <param name="version">Version string shown in the report.</param>
        /// <param name="logLines">The retained diagnostic-log lines (oldest..newest); only encoder lines are taken.</param>
        /// <param name="logLimit">Keep only the newest this many encoder lines.</param>
        public static string Build(string station, string version, DateTime now,
            IList<ConnectionReportEncoder> encoders, IEnumerable<string> logLines, int logLimit = 300)
        {
            // Invariant culture keeps weekday names, dates and the formatted counts the same
            // whatever the machine's locale.
            var c = CultureInfo.InvariantCulture;
            var text = new StringBuilder();
            text.AppendLine("BRABERIX ENCODER CONNECTION REPORT");
            text.AppendLine("Station: " + (string.IsNullOrWhiteSpace(station) ? "(not set)" : station.Trim()));
            text.AppendLine("BrabeRix version: " + version);
            text.AppendLine("Report made: " + now.ToString("dddd yyyy-MM-dd HH:mm:ss", c) +
                " (local time, " + TimeZoneLabel(now) + ")");
            text.AppendLine("Encoders: " + (encoders != null ? encoders.Count : 0));
            text.AppendLine();
            text.AppendLine("HOW TO READ THIS: Times are local. 'Monitored' counts only time while " +
                "GO LIVE was on and that encoder was switched on, so planned off-air time is never " +
                "downtime. A 'drop' is an established connection that ended without the operator " +
                "asking. 'Reconnect attempts' are automatic retries; 'reconnected' are successful " +
                "ones. Uptime = (monitored - down) / monitored; it shows — until 5 minutes have " +
                "been monitored. Lines marked INTENTIONAL DISCONNECT (the operator's DISCONNECT or " +
                "Alt+L, a scheduled Disconnect or Connection Transfer, or BrabeRix closed while " +
                "live) are planned: they are not drops, not failures and not downtime, and the time " +
                "off air after them is not monitored. History covers the last " +
                EncoderReliabilityMath.HistoryDays + " days.");
            text.AppendLine();

            // A null list is walked as empty; the "Encoders:" line above has already printed 0 for
            // it.
            foreach (var entry in encoders ?? new List<ConnectionReportEncoder>())
            {
                var settings = entry.Settings ?? new EncoderSettings();
                var record = entry.Record ?? new EncoderReliabilityRecord();
                // Hours are sorted ascending, so the problem-hour table lists them oldest first.
                var hours = (record.Hours ?? new List<ReliabilityHour>()).OrderBy(h => h.Hour).ToList();
                text.AppendLine("==================================================");
                // The name from the record is preferred; the settings name is used only when the
                // record's name is blank.
                text.AppendLine("ENCODER: " + (string.IsNullOrWhiteSpace(record.Name) ? settings.Name : record.Name));
                // When the type equals "SHOUTcast v1" (ignoring case), the mount/stream ID part is
                // left out.
                text.AppendLine("Server: " + settings.Type + " · " + settings.Host + ":" + settings.Port +
                    (string.Equals(settings.Type, "SHOUTcast v1", StringComparison.OrdinalIgnoreCase)
                        ? "" : " · mount/stream ID " + settings.Mount) + " · MP3 " + settings.Bitrate + " kbps");
                text.AppendLine("Switched on for GO LIVE: " + (settings.Enabled ? "yes" : "no") +
                    " · Automatic reconnection: " + (settings.AutoReconnect ? "yes" : "no"));
                text.AppendLine("Status now: " + entry.Status +
                    (string.IsNullOrWhiteSpace(entry.ConnectedFor) || entry.ConnectedFor == "—"
                        ? "" : " (connected for " + entry.ConnectedFor + ")"));
                text.AppendLine("Last connected: " + When(record.LastConnected) +
                    " · Last automatic reconnect: " + When(record.LastReconnected));
                text.AppendLine("Drops today: " + EncoderReliabilityMath.InterruptionsToday(record, now));
                text.AppendLine("Downtime today / 7 days / 30 days: " +
                    EncoderReliabilityMath.Duration(EncoderReliabilityMath.DownSecondsToday(record, now)) + " / " +
                    EncoderReliabilityMath.Duration(EncoderReliabilityMath.DownSecondsDays(record, now, 7)) + " / " +
                    EncoderReliabilityMath.Duration(EncoderReliabilityMath.DownSecondsDays(record, now, 30)));
                // The 24 h window starts 23 hours before now. The 7- and 30-day windows start at
                // midnight 6 and 29 days before today, so each counts today as one of its days.
                text.AppendLine("Uptime 24 h / 7 days / 30 days: " +
                    EncoderReliabilityMath.PercentText(EncoderReliabilityMath.UptimePercent(EncoderReliabilityMath.Since(record, now.AddHours(-23)))) + " / " +
                    EncoderReliabilityMath.PercentText(EncoderReliabilityMath.UptimePercent(EncoderReliabilityMath.Since(record, now.Date.AddDays(-6)))) + " / " +
                    EncoderReliabilityMath.PercentText(EncoderReliabilityMath.UptimePercent(EncoderReliabilityMath.Since(record, now.Date.AddDays(-29)))));
                text.AppendLine();
                text.AppendLine("DAILY HISTORY (newest first)");
                text.AppendLine("date       | weekday | monitored | downtime | drops | reconnect attempts | reconnected | uptime");
                // Goes back from today through HistoryDays calendar days, so the rows come out
                // newest first.
                for (int daysBack = 0; daysBack < EncoderReliabilityMath.HistoryDays; daysBack++)
                {
                    var day = now.Date.AddDays(-daysBack);
                    // An hour belongs to the day its start time falls on.
                    var dayHours = hours.Where(h => h.Hour.Date == day).ToList();
                    long monitored = dayHours.Sum(h => h.MonitoredSeconds);
                    // A day is skipped only when it has no monitored time, no drops and no
                    // reconnect attempts. A day with 0 monitored seconds but one attempt still
                    // prints.
                    if (monitored == 0 && dayHours.All(h => h.Interruptions == 0 && h.ReconnectAttempts == 0)) continue;
                    // The Pad widths match the column widths in the header line, so the columns
                    // line up; the last column is not padded.
                    text.AppendLine(day.ToString("yyyy-MM-dd", c) + " | " + day.ToString("ddd", c) +
                        "     | " + Pad(EncoderReliabilityMath.Duration(monitored), 9) +
                        " | " + Pad(EncoderReliabilityMath.Duration(dayHours.Sum(h => h.DownSeconds)), 8) +
                        " | " + Pad(dayHours.Sum(h => h.Interruptions).ToString(c), 5) +
                        " | " + Pad(dayHours.Sum(h => h.ReconnectAttempts).ToString(c), 18) +
                        " | " + Pad(dayHours.Sum(h => h.Reconnections).ToString(c), 11) +
                        " | " + EncoderReliabilityMath.PercentText(EncoderReliabilityMath.UptimePercent(dayHours)));
                }
                // Keeps hours starting on or after midnight 29 days before today that had a drop,
                // downtime or a retry.
                var problemHours = hours.Where(h => h.Hour >= now.Date.AddDays(-29) &&
                    (h.Interruptions > 0 || h.DownSeconds > 0 || h.ReconnectAttempts > 0)).ToList();
                text.AppendLine();
                text.AppendLine("HOURS WITH A DROP, DOWNTIME OR RECONNECT ATTEMPT (oldest first): " +
                    (problemHours.Count == 0 ? "none" : problemHours.Count.ToString(c)));
                if (problemHours.Count > 0)
                {
                    text.AppendLine("hour starting        | monitored | downtime | drops | reconnect attempts | reconnected");
                    foreach (var h in problemHours)
                        text.AppendLine(h.Hour.ToString("ddd yyyy-MM-dd HH:00", c) +
                            " | " + Pad(EncoderReliabilityMath.Duration(h.MonitoredSeconds), 9) +
                            " | " + Pad(EncoderReliabilityMath.Duration(h.DownSeconds), 8) +
                            " | " + Pad(h.Interruptions.ToString(c), 5) +
                            " | " + Pad(h.ReconnectAttempts.ToString(c), 18) +
                            " | " + h.Reconnections.ToString(c));
                    // Counts the problem hours by clock hour. Two problem hours that both start at
                    // 14:00 on different days give "14:00 x2".
                    text.AppendLine("Problem hours by hour of day (all " + EncoderReliabilityMath.HistoryDays +
                        " days): " + string.Join(", ", problemHours.GroupBy(h => h.Hour.Hour).
                            OrderBy(g => g.Key).Select(g => g.Key.ToString("00", c) + ":00 x" + g.Count())));
                }
                text.AppendLine();
            }

            // Where preserves the log's oldest-to-newest order.
            var kept = (logLines ?? Enumerable.Empty<string>()).Where(IsEncoderLogLine).ToList();
            // A logLimit of zero or less keeps every line.
            if (logLimit > 0 && kept.Count > logLimit) kept = kept.Skip(kept.Count - logLimit).ToList();
            text.AppendLine("==================================================");
            text.AppendLine("ENCODER LINES FROM TODAY'S DIAGNOSTIC LOG (oldest first, up to " +
                logLimit + "): " + kept.Count);
            foreach (var line in kept)
                text.AppendLine(line);
            text.AppendLine();
            text.AppendLine("Suggested question: Look for patterns in these encoder drops and " +
                "downtime (time of day, day of week, one encoder versus all, reconnect success) and " +
                "suggest likely causes and fixes.");
            return text.ToString();
        }

        /// <summary>
        /// DateTime.MinValue stands for no recorded time and prints as "never".
        /// </summary>
        private static string When(DateTime t) { return t == DateTime.MinValue ? "never" : t.ToString("ddd yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }
        /// <summary>
        /// PadRight never truncates, so a longer value pushes the rest of its row to the right.
        /// </summary>
        private static string Pad(string s, int width) { return (s ?? "").PadRight(width); }

        private static string TimeZoneLabel(DateTime now)
        {
            try
            {
                var zone = TimeZoneInfo.Local;
                var offset = zone.GetUtcOffset(now);
                // The "hh" format drops the sign, so it is added by hand: an offset of minus five
                // hours gives "UTC-05:00". The daylight or standard name is chosen by whether now
                // falls in daylight saving time.
                return (zone.IsDaylightSavingTime(now) ? zone.DaylightName : zone.StandardName) +
                    ", UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\:mm", CultureInfo.InvariantCulture);
            }
            catch { return "time zone unknown"; }
        }

    }
}
