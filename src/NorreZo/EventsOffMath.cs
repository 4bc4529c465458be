using System;

namespace NorreZo
{
    /// <summary>
    /// Logic for turning scheduled events off for a while: clamping the minutes,
    /// the countdown text, and which events are ticked by default.
    /// </summary>
    public static class EventsOffMath
    {
        public const int DefaultAutoOnMinutes = 30;

        /// <summary>Clamp a typed minutes value to a sane 5–240 range.</summary>
        public static int ClampMinutes(int m)
        {
            // Zero or negative input falls back to 30 minutes, and the result is then held to
            // 5–240. For example, 1 becomes 5 and 500 becomes 240.
            return Math.Max(5, Math.Min(240, m <= 0 ? DefaultAutoOnMinutes : m));
        }

        /// <summary>Remaining-time text for the banner: "H:MM:SS" when 60+ min, else "M:SS".</summary>
        public static string Countdown(TimeSpan left)
        {
            // An overdue timer shows 0:00 rather than a negative time.
            if (left < TimeSpan.Zero) left = TimeSpan.Zero;
            if (left.TotalHours >= 1) return ((int)left.TotalHours) + ":" + left.Minutes.ToString("00") + ":" + left.Seconds.ToString("00");
            return left.Minutes + ":" + left.Seconds.ToString("00");
        }

        /// <summary>An event is ticked by default only when Add to ad report is on.</summary>
        public static bool PreTick(ScheduleEvent e)
        {
            return e != null && e.AddToAdReport;
        }
    }
}
