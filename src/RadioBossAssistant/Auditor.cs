/*
 * Checks a list of scheduler events for problems and returns them as severity-tagged alerts.
 * Analyze keeps only enabled events and checks each one's source, hours setting, start time and
 * filler folder. It then groups launches into day-and-time slots to find collisions, and scans
 * each day's sorted launch times for launches two minutes or less apart. IsCommand and TargetPath
 * classify and clean the FileName value for these checks. When nothing is flagged, a single OK
 * item is returned, so the result is never empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RadioBossAssistant
{
    /// <summary>
    /// Plain result record; Analyze uses the severities ERROR, WARNING and OK.
    /// </summary>
    internal sealed class AlertItem
    {
        public string Severity, Event, Message;

        public AlertItem(string severity, string eventName, string message)
        {
            Severity = severity;
            Event = eventName;
            Message = message;
        }
    }

    internal static class Auditor
    {
        /// <summary>
        /// Trims and lowercases the value, then matches connect or disconnect exactly, or one of
        /// the listed prefixes; the relay prefix has no trailing space, so it matches with or
        /// without arguments.
        /// </summary>
        private static bool IsCommand(string s)
        {
            var a = (s ?? "").Trim().ToLowerInvariant();
            return a == "connect" || a == "disconnect"
                || a.StartsWith("run ")
                || a.StartsWith("getrandomplaylist ")
                || a.StartsWith("scheduler ")
                || a.StartsWith("relay")
                || a.StartsWith("load ")
                || a.StartsWith("download ");
        }

        /// <summary>
        /// Strips a random-playlist prefix or a trailing *1 marker, then surrounding quotes. For
        /// example, getrandomplaylist "C:\Music" skips 18 characters, the prefix plus its space,
        /// and gives C:\Music, while "C:\a.mp3"*1 gives C:\a.mp3.
        /// </summary>
        private static string TargetPath(string source)
        {
            var raw = (source ?? "").Trim();
            if (raw.StartsWith("getrandomplaylist ", StringComparison.OrdinalIgnoreCase))
            {
                return raw.Substring(18).Trim().Trim('"');
            }
            if (raw.EndsWith("*1"))
            {
                raw = raw.Substring(0, raw.Length - 2);
            }
            return raw.Trim('"');
        }

        public static List<AlertItem> Analyze(List<SdlEvent> events)
        {
            var alerts = new List<AlertItem>();
            var days = new[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
            // Every later check, including the collision and near-miss passes, looks only at
            // enabled events.
            var enabled = events.Where(x => x.Bool("EnabledEvent")).ToList();

            // Per-event structural checks

            foreach (var ev in enabled)
            {
                string fn = ev.Get("FileName", "");

                // Missing source path

                if (string.IsNullOrWhiteSpace(fn))
                {
                    alerts.Add(new AlertItem("ERROR", ev.Name, "No filename or command."));
                }
                else if (!IsCommand(fn))
                {
                    var path = TargetPath(fn);
                    // A value with a backslash or colon is treated as a path and must exist as a
                    // file or a folder; anything else that is not a command is reported as
                    // unrecognized.
                    bool looksLikePath = path.Contains("\\") || path.Contains(":");

                    if (looksLikePath && !File.Exists(path) && !Directory.Exists(path))
                    {
                        alerts.Add(new AlertItem("ERROR", ev.Name, "Missing path: " + path));
                    }
                    else if (!looksLikePath)
                    {
                        alerts.Add(new AlertItem("ERROR", ev.Name, "Not a recognized command or file path: " + fn));
                    }
                }

                // Hours-mode with no hours set

                if (ev.Get("TimeType", "") == "1" && string.IsNullOrEmpty(ev.Get("Hours", "")))
                {
                    alerts.Add(new AlertItem("ERROR", ev.Name, "Hours mode selected but no hours are checked."));
                }

                // Single-time events at exactly midnight are suspicious

                if (ev.Get("TimeType", "") != "1" && ev.Times().Count > 0 && ev.Times()[0] == TimeSpan.Zero)
                {
                    // Only the first entry of Times() is checked, and only when TimeType is not
                    // the hours mode "1".
                    alerts.Add(new AlertItem("WARNING", ev.Name, "Single start time is midnight. Confirm this is intentional."));
                }

                // Sweeper folder missing

                if (ev.Bool("UseFillers") && !string.IsNullOrWhiteSpace(ev.Get("FillersSource", "")) && !Directory.Exists(ev.Get("FillersSource", "")))
                {
                    alerts.Add(new AlertItem("WARNING", ev.Name, "Sweeper folder does not exist: " + ev.Get("FillersSource", "")));
                }
            }

            // Collision detection: two+ events launching the same source at the same day/time

            var launchSlots = new Dictionary<string, List<SdlEvent>>();

            // Builds a key from the day index and the time, so Days "01" padded to "0100000" with
            // 08:00 gives "1|08:00:00". Only the first seven characters of a longer pattern are
            // read.
            foreach (var ev in enabled)
            {
                // Effective active days (if days pattern shorter than 7, rest are off)

                string dayPattern = ev.Get("Days", "0000000").PadRight(7, '0');

                for (int d = 0; d < 7; d++)
                {
                    if (dayPattern[d] != '1')
                    {
                        continue;
                    }

                    foreach (var t in ev.Times())
                    {
                        string k = d + "|" + t;

                        if (!launchSlots.ContainsKey(k))
                        {
                            launchSlots[k] = new List<SdlEvent>();
                        }

                        launchSlots[k].Add(ev);
                    }
                }
            }

            // Only slots shared by two or more launches can conflict.
            foreach (var kv in launchSlots.Where(x => x.Value.Count > 1))
            {
                // Multiple events launch at the same instant is this a real conflict,
                // or does one of them wait in line for the others (don't start until done)?

                var parts = kv.Key.Split('|');
                int day = int.Parse(parts[0]);
                // Parses back the TimeSpan text that was written into the key.
                var time = TimeSpan.Parse(parts[1]);

                // Same source twice at once is always a conflict no matter what

                bool duplicateSourceSameSlot = kv.Value.GroupBy(x => x.Get("FileName", ""), StringComparer.OrdinalIgnoreCase)
                    .Any(g => g.Count() > 1);

                // Multiple events at the same slot that do NOT all wait for each other

                bool someoneDoesNotWait = kv.Value.Any(x => x.Bool("Immediately") || x.Bool("Above") || IsCommand(x.Get("FileName", "")));

                // Duplicates are found by the raw FileName, ignoring case. One event that is
                // immediate, Above or a command is enough to flag the slot. The duplicate message
                // wins when both apply, and the time shows on a 12-hour clock in the current
                // culture, such as 1:30:00 PM.
                if (duplicateSourceSameSlot || someoneDoesNotWait)
                {
                    alerts.Add(new AlertItem(
                        "ERROR",
                        string.Join(" + ", kv.Value.Select(x => x.Name).ToArray()),
                        (duplicateSourceSameSlot ? "Duplicate source at the same launch time: " : "Competing immediate/command launch: ") + days[day] + " " + DateTime.Today.Add(time).ToString("h:mm:ss tt")));
                }
            }

            // Near-miss: events in consecutive evaluation slots with zero or tiny gap but

            // the later one does not wait normally (likely to slam into each other at runtime)

            for (int d = 0; d < 7; d++)
            {
                // Collects every launch on this day so adjacent times can be compared.
                var slots = new List<Tuple<TimeSpan, SdlEvent>>();

                foreach (var ev in enabled)
                {
                    if (ev.Get("Days", "0000000").PadRight(7, '0')[d] != '1')
                    {
                        continue;
                    }

                    foreach (var t in ev.Times())
                    {
                        slots.Add(Tuple.Create(t, ev));
                    }
                }

                slots = slots.OrderBy(x => x.Item1).ToList();

                for (int i = 0; i < slots.Count - 1; i++)
                {
                    // Only neighbors in sorted order are compared. A gap of zero is skipped
                    // because the slot pass already handled it, so 08:00 and 08:01:30 give 1.5 and
                    // are reported as "1.5 minute(s)".
                    double gapMin = (slots[i + 1].Item1 - slots[i].Item1).TotalMinutes;
                    SdlEvent later = slots[i + 1].Item2;
                    // The same not-waiting test as the slot pass, but applied only to the later
                    // event.
                    bool laterWaits = !later.Bool("Immediately") && !later.Bool("Above") && !IsCommand(later.Get("FileName", ""));

                    if (gapMin > 0 && gapMin <= 2 && !laterWaits)
                    {
                        alerts.Add(new AlertItem(
                            "WARNING",
                            slots[i].Item2.Name + " → " + later.Name,
                            days[d] + ": only " + gapMin.ToString("0.##") + " minute(s) apart, and the later event does not wait normally."));
                    }
                }
            }

            // Gives the caller a positive result instead of an empty list.
            if (alerts.Count == 0)
            {
                alerts.Add(new AlertItem("OK", "Schedule", "No structural problems detected."));
            }

            return alerts;
        }
    }
}
