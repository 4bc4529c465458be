using System;
using System.Collections.Generic;
using System.Globalization;

namespace NorreZo
{
    /// <summary>
    /// One scheduled event. Field initialisers are what a new event starts with in the scheduler dialog.
    /// </summary>
    [Serializable]
    public class ScheduleEvent
    {
        public string Name = "";
        public string Group = "General";
        public string Page = "";                 // blank = Regular
        public string Action = "Play Audio";
        public string FilePath = "";
        public DateTime StartTime = DateTime.MinValue;               // MinValue = unset
        public DateTime ConnectionReconnectTime = DateTime.MinValue; // Connection Transfer only
        public string Days = "Mon,Tue,Wed,Thu,Fri,Sat,Sun";
        public string Hours = "";                // specific hours, comma separated
        public int Minute;
        public int Second;
        public int RepeatMinutes;                // 0 = no repeat
        public bool Enabled = true;
        public bool Interrupt;
        public bool FadeBeforeInterrupt;
        public int InterruptFadeSeconds = 2;
        public bool PlayWithoutCrossfade;
        public bool OneShot;
        public bool IncludeInPrint = true;
        public bool ClearPlaylistBeforeImport;
        public bool ShuffleImportedPlaylist;
        public bool AddToAdReport;
        public string ClientName = "";
        public List<string> AdditionalClients = new List<string>();
        public int AdSpotSeconds = 30;
        public bool HasRunDates;
        public DateTime RunFrom = DateTime.MinValue;
        public DateTime RunUntil = DateTime.MinValue;
        public bool MaximumWaitEnabled;
        public int MaximumWaitMinutes;

        /// <summary>The weekday is one of Days and, with run dates set, the date lies in RunFrom..RunUntil.</summary>
        public bool RunsOnDate(DateTime day)
        {
            if ((Days ?? "").IndexOf(day.ToString("ddd", CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) < 0) return false;
            return !HasRunDates || (day.Date >= RunFrom.Date && day.Date <= RunUntil.Date);
        }
    }
}
