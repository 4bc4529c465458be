/*
 * Holds one encoder's name with its summed monitored and down seconds and its drop and reconnect
 * counts.
 */
namespace NorreZo
{
    public sealed class DailySummaryEncoder
    {
        public string Name = "";
        public long MonitoredSeconds;
        public long DownSeconds;
        public int Drops;
        public int ReconnectAttempts;
        public int Reconnections;
    }
}
