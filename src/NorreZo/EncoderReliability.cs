/*
 * Tracks per-encoder uptime in one-hour buckets, turns it into display text, and saves the whole
 * store as XML. HourFor returns the bucket for the current hour, creating it if needed, and Prune
 * drops buckets older than the history window. The Since, Today and Days helpers select or sum
 * buckets, and UptimePercent, PercentText and Duration turn totals into text. Serialize and
 * Deserialize round-trip an EncoderReliabilityStore, which holds one record per encoder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NorreZo
{
    /// <summary>
    /// One local clock hour of counters. HourFor creates buckets with Hour already cut to the top
    /// of the hour, and its equality lookups depend on that.
    /// </summary>
    [Serializable]
    public class ReliabilityHour
    {
        public DateTime Hour;
        public int MonitoredSeconds;
        public int DownSeconds;
        public int Interruptions;
        public int ReconnectAttempts;
        public int Reconnections;
    }

    /// <summary>
    /// HourFor keeps Hours in ascending Hour order, which lets it usually match the last entry
    /// without searching.
    /// </summary>
    [Serializable]
    public class EncoderReliabilityRecord
    {
        public string EncoderId = "";
        public string Name = "";
        public DateTime LastConnected = DateTime.MinValue;
        public DateTime LastReconnected = DateTime.MinValue;
        public List<ReliabilityHour> Hours = new List<ReliabilityHour>();
    }

    [Serializable]
    public class EncoderReliabilityStore
    {
        public int FormatVersion = 1;
        public List<EncoderReliabilityRecord> Encoders = new List<EncoderReliabilityRecord>();
    }

    public static class EncoderReliabilityMath
    {
        public const int MinimumMonitoredSecondsForPercent = 300;
        public const int HistoryDays = 30;

        /// <summary>
        /// Cuts localNow to its hour, so 14:37:12 becomes 14:00:00. The last bucket is tried first,
        /// then the whole list. A new bucket is appended and the list re-sorted, so Hours stays
        /// ordered even if the clock moved backwards.
        /// </summary>
        public static ReliabilityHour HourFor(EncoderReliabilityRecord record, DateTime localNow)
        {
            DateTime hour = new DateTime(localNow.Year, localNow.Month, localNow.Day, localNow.Hour, 0, 0);
            ReliabilityHour last = record.Hours.Count > 0 ? record.Hours[record.Hours.Count - 1] : null;
            if (last != null && last.Hour == hour) return last;
            ReliabilityHour existing = record.Hours.FirstOrDefault(h => h.Hour == hour);
            if (existing != null) return existing;
            ReliabilityHour created = new ReliabilityHour { Hour = hour };
            record.Hours.Add(created);
            record.Hours.Sort((a, b) => a.Hour.CompareTo(b.Hour));
            return created;
        }

        public static void Prune(EncoderReliabilityRecord record, DateTime localNow)
        {
            // The cutoff is midnight 31 days before today, so that day and every later bucket are
            // kept.
            DateTime cutoff = localNow.Date.AddDays(-(HistoryDays + 1));
            record.Hours.RemoveAll(h => h.Hour < cutoff);
        }

        public static IEnumerable<ReliabilityHour> Since(EncoderReliabilityRecord record, DateTime fromLocal)
        {
            // The start is cut to its hour so the bucket containing it is included; a start of
            // 09:45 includes the 09:00 bucket.
            DateTime fromHour = new DateTime(fromLocal.Year, fromLocal.Month, fromLocal.Day, fromLocal.Hour, 0, 0);
            return record.Hours.Where(h => h.Hour >= fromHour);
        }

        public static int InterruptionsToday(EncoderReliabilityRecord record, DateTime localNow)
        {
            return record.Hours.Where(h => h.Hour.Date == localNow.Date).Sum(h => h.Interruptions);
        }

        public static int DownSecondsToday(EncoderReliabilityRecord record, DateTime localNow)
        {
            return record.Hours.Where(h => h.Hour.Date == localNow.Date).Sum(h => h.DownSeconds);
        }

        public static int DownSecondsDays(EncoderReliabilityRecord record, DateTime localNow, int days)
        {
            // With days = 7 the start is midnight six days ago, covering today plus six earlier
            // days; days = 1 covers today only.
            DateTime from = localNow.Date.AddDays(-(days - 1));
            return record.Hours.Where(h => h.Hour >= from).Sum(h => h.DownSeconds);
        }

        public static double? UptimePercent(IEnumerable<ReliabilityHour> hours)
        {
            long monitored = 0;
            long down = 0;
            foreach (ReliabilityHour h in hours)
            {
                monitored += h.MonitoredSeconds;
                // Down time is capped at each hour's monitored time, so one bad hour cannot push
                // the total below zero.
                down += Math.Min(h.DownSeconds, h.MonitoredSeconds);
            }
            // Under 300 monitored seconds gives null, which PercentText shows as a dash. For
            // example, 3600 monitored and 36 down gives 99.0.
            if (monitored < MinimumMonitoredSecondsForPercent) return null;
            return Math.Max(0, Math.Min(100, (monitored - down) * 100.0 / monitored));
        }

        public static string PercentText(double? percent)
        {
            if (!percent.HasValue) return "—";
            double p = percent.Value;
            // From 99.995 up, two decimals would round to 100.00, so "100%" is shown. Otherwise
            // 99.2 shows as "99.20%" and 97.26 as "97.3%", using the current culture's decimal
            // separator.
            if (p >= 99.995) return "100%";
            string format = p >= 99.0 ? "0.00" : "0.0";
            return p.ToString(format, CultureInfo.CurrentCulture) + "%";
        }

        public static string Duration(long seconds)
        {
            // Shows the two largest units: 90061 gives "1d 1h", 3725 gives "1h 02m" and 125 gives
            // "2m 05s". Zero or negative input gives "0s".
            if (seconds <= 0) return "0s";
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            if (span.TotalDays >= 1) return ((int)span.TotalDays) + "d " + span.Hours + "h";
            if (span.TotalHours >= 1) return ((int)span.TotalHours) + "h " + span.Minutes.ToString("00") + "m";
            if (span.TotalMinutes >= 1) return span.Minutes + "m " + span.Seconds.ToString("00") + "s";
            return span.Seconds + "s";
        }
    }

    public static class EncoderReliabilityFile
    {
        public static string Serialize(EncoderReliabilityStore store)
        {
            // Utf8Writer makes the XML declaration say UTF-8 instead of the UTF-16 a plain
            // StringWriter reports.
            using (StringWriter sw = new Utf8Writer())
            {
                new XmlSerializer(typeof(EncoderReliabilityStore)).Serialize(sw, store);
                return sw.ToString();
            }
        }

        public static EncoderReliabilityStore Deserialize(string xml)
        {
            // Null is read as an empty string, which XmlSerializer rejects with an exception, as
            // it does any malformed XML.
            using (StringReader sr = new StringReader(xml ?? ""))
                return (EncoderReliabilityStore)new XmlSerializer(typeof(EncoderReliabilityStore)).Deserialize(sr);
        }

        private sealed class Utf8Writer : StringWriter
        {
            public override System.Text.Encoding Encoding { get { return new System.Text.UTF8Encoding(false); } }
        }
    }
}
