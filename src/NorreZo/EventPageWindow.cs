using System;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using TagLib;

namespace NorreZo
{
    // ── Event pages ─────────────────────────────────────────────

    /// <summary>Time window that switches BrabeRix's web player to a page of its choosing.</summary>
    [Serializable]
    public class EventPageWindow
    {
        /// <summary>
        /// Start and End are compared as local wall-clock values; when RepeatWeekly is set only
        /// their weekday and time of day matter.
        /// </summary>
        public DateTime Start;
        public DateTime End;

        /// <summary>True: the window's date/time corresponds to "today's" weekday and time of day, repeating each week.</summary>
        public bool RepeatWeekly;
    }
}
