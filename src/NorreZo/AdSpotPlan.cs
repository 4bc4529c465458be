using System;
using System.Linq;

namespace NorreZo
{
    // Several ad clients in one MP3: the time between their spots, and where each spot starts.
    public static class AdSpotPlan
    {
        public static readonly int[] SpacingChoices = { 10, 15, 20, 30, 60 };

        /// <summary>A listed spacing stays; anything else becomes the default 30 seconds.</summary>
        public static int NormalizeSpacing(int seconds) { return SpacingChoices.Contains(seconds) ? seconds : 30; }

        /// <summary>Offset into the MP3 as m:ss, for example 90 gives "1:30".</summary>
        public static string OffsetText(int seconds)
        {
            seconds = Math.Max(0, seconds);
            return (seconds / 60) + ":" + (seconds % 60).ToString("00");
        }
    }
}
