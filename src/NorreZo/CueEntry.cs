using System;

namespace NorreZo
{
    // One song in a cue sheet: where it starts in the recording, and what it is.
    [Serializable]
    public class CueEntry
    {
        public string StartTime = "";     // clock text, for example "03:25"
        public long OffsetMilliseconds;
        public string Artist = "";
        public string Title = "";
    }
}
