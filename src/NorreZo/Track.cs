using System;
using System.IO;

namespace NorreZo
{
    /// <summary>
    /// One playlist item. Grids bind to it by name, so the members are properties.
    /// </summary>
    [Serializable]
    public class Track
    {
        public string FilePath { get; set; } = "";
        public string Title { get; set; }          // null until known: callers use Title ?? file name
        public string Artist { get; set; } = "";
        public string Length { get; set; } = "";   // length as text, for example "3:25"
        public bool IsScheduled { get; set; }      // queued by a scheduled event
        public DateTime QueuedAt { get; set; } = DateTime.MinValue; // when a scheduled event queued it
        public int MaximumWaitMinutes { get; set; } // 0 = waits as long as it takes

        /// <summary>Now-playing text: ARTIST - TITLE, or the title alone when there is no artist.</summary>
        public string Display
        {
            get
            {
                string title = Title ?? Path.GetFileNameWithoutExtension(FilePath ?? "");
                return string.IsNullOrWhiteSpace(Artist) ? title : Artist + " - " + title;
            }
        }
    }

    // When a waiting scheduled item was queued, and whether it waited past its own maximum.
    public static class ScheduleQueuePolicy
    {
        public static DateTime QueueTime(Track t) { return t == null ? DateTime.MinValue : t.QueuedAt; }

        public static bool IsExpired(Track t, DateTime now)
        {
            DateTime q = QueueTime(t);
            return q != DateTime.MinValue && t.MaximumWaitMinutes > 0 && (now - q).TotalMinutes > t.MaximumWaitMinutes;
        }
    }
}
