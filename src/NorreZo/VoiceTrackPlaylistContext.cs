/*
 * Mutable data holder grouping an insertion index with two Track references, containing no logic.
 */
using System.Windows.Forms;

namespace NorreZo
{
    public sealed class VoiceTrackPlaylistContext
    {
        public int InsertIndex;
        public Track Outgoing;
        public Track Incoming;
    }

}
