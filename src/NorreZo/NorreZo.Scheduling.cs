/*
 * Works out where playback resumes after a restart. ResumePlan picks the next playlist index from
 * the saved index and path. StartupScheduleRecovery pulls scheduled tracks out of the restored
 * list in place, sorts them into too-late and waiting, reinserts the waiting ones where regular
 * playback would resume, and reports both start points. SavedCueSheet holds one day's cue entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreZo
{
    [Serializable]
    public class SavedCueSheet
    {
        public DateTime Day = DateTime.Today;
        public List<CueEntry> Entries = new List<CueEntry>();
    }

    // Resume planning for Last Session restore: the item after the last one
    // played, otherwise the last index itself, wrapping to the top when repeat is on.
    public static class ResumePlan
    {
        /// <summary>
        /// lastIndex counts only if the path there equals lastPath; otherwise the matching path
        /// nearest to lastIndex wins, the lower index on a tie. With paths [a, b, a], lastIndex 2
        /// and lastPath "b", the match is 1 and the result 2.
        /// </summary>
        public static int NextIndex(IList<string> playlistPaths, int lastIndex, string lastPath, bool repeat)
        {
            if (playlistPaths == null || playlistPaths.Count == 0) return -1;
            int current = -1;
            if (lastIndex >= 0 && lastIndex < playlistPaths.Count && SamePath(playlistPaths[lastIndex], lastPath)) current = lastIndex;
            if (current < 0 && !string.IsNullOrWhiteSpace(lastPath))
            {
                int best = -1;
                for (int i = 0; i < playlistPaths.Count; i++)
                    if (SamePath(playlistPaths[i], lastPath) && (best < 0 || Math.Abs(i - lastIndex) < Math.Abs(best - lastIndex))) best = i;
                current = best;
            }
            int candidate = current >= 0 ? current + 1 : (lastIndex >= 0 ? lastIndex : -1);
            if (candidate < 0) return -1;
            if (candidate >= playlistPaths.Count) return repeat ? 0 : -1;
            return Math.Max(0, candidate);
        }
        static bool SamePath(string a, string b) { return !string.IsNullOrWhiteSpace(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    }

    public sealed class StartupScheduleRecovery
    {
        /// <summary>
        /// The scheduled track that was playing at shutdown; it is taken out of the list and not
        /// requeued.
        /// </summary>
        public Track Interrupted;
        public readonly List<Track> TooLate = new List<Track>();
        public readonly List<Track> Waiting = new List<Track>();
        /// <summary>
        /// A track queued more than this many minutes before now counts as too late.
        /// </summary>
        public const int LateMinutes = 30;
        /// <summary>
        /// LineUpIndex is where playback starts, at the first waiting track if any; NormalIndex is
        /// where regular playback resumes after them.
        /// </summary>
        public int LineUpIndex = -1, NormalIndex = -1;

        /// <summary>
        /// Changes tracks in place, so the caller's list ends with the waiting scheduled tracks
        /// inserted and every other scheduled track removed.
        /// </summary>
        public static StartupScheduleRecovery Recover(IList<Track> tracks, int lastIndex, string lastPath, int normalIndex, string normalPath, DateTime now, bool repeat)
        {
            var r = new StartupScheduleRecovery();
            if (tracks == null) return r;
            // normalOrigin is the interrupted position counted among the tracks that stay once the
            // scheduled items are removed, so it can be used later as a fallback.
            int interrupted = FindNear(tracks, lastIndex, lastPath, false), normalOrigin = interrupted < 0 ? -1 : tracks.Take(interrupted).Count(x => x == null || !x.IsScheduled);
            bool wasScheduled = interrupted >= 0 && tracks[interrupted].IsScheduled;
            // An interrupted regular track becomes the anchor, so regular playback resumes after
            // it if the saved normal path is no longer found.
            Track normalAnchor = (interrupted >= 0 && !wasScheduled) ? tracks[interrupted] : null;
            if (wasScheduled) { r.Interrupted = tracks[interrupted]; tracks.RemoveAt(interrupted); }
            foreach (var x in tracks.Where(x => x != null && x.IsScheduled).ToList())
            {
                DateTime q = ScheduleQueuePolicy.QueueTime(x);
                // A track with no queue time is late only when expired.
                bool late = ScheduleQueuePolicy.IsExpired(x, now) || (q != DateTime.MinValue && (now - q).TotalMinutes > LateMinutes);
                tracks.Remove(x);
                if (late) r.TooLate.Add(x); else r.Waiting.Add(x);
            }
            // OrderBy is stable, so items with equal queue times keep their trigger order.
            var byQueueTime = r.Waiting.OrderBy(ScheduleQueuePolicy.QueueTime).ToList(); r.Waiting.Clear(); r.Waiting.AddRange(byQueueTime);

            int normal = FindNear(tracks, normalIndex, normalPath, false);
            if (normal < 0 && normalAnchor != null)
            { int at = tracks.IndexOf(normalAnchor); normal = at < 0 ? -1 : at + 1 < tracks.Count ? at + 1 : (repeat && tracks.Count > 0) ? 0 : -1; }
            else if (normal < 0 && normalOrigin >= 0)
            { int at = Math.Max(0, Math.Min(normalOrigin, tracks.Count)); normal = at < tracks.Count ? at : (repeat && tracks.Count > 0) ? 0 : -1; }

            if (r.Waiting.Count > 0)
            {
                int start = normal >= 0 ? normal : 0;
                // With normal at 3 and two waiting tracks, they go to 3 and 4, LineUpIndex is 3
                // and NormalIndex 5.
                for (int i = 0; i < r.Waiting.Count; i++) tracks.Insert(start + i, r.Waiting[i]);
                r.LineUpIndex = start;
                int afterWaiting = start + r.Waiting.Count;
                // Wraps to 0 only when repeat is on and regular tracks remain besides the waiting
                // ones.
                r.NormalIndex = afterWaiting < tracks.Count ? afterWaiting : (repeat && tracks.Count > r.Waiting.Count) ? 0 : -1;
            }
            else { r.LineUpIndex = normal; r.NormalIndex = normal; }
            return r;
        }

        /// <summary>
        /// The given index wins if its path matches; otherwise the nearest match, and -1 for a
        /// blank or absent path.
        /// </summary>
        static int FindNear(IList<Track> tracks, int index, string path, bool scheduledOnly)
        {
            if (string.IsNullOrWhiteSpace(path)) return -1;
            if (index >= 0 && index < tracks.Count && tracks[index] != null && string.Equals(tracks[index].FilePath, path, StringComparison.OrdinalIgnoreCase)) return index;
            int best = -1;
            for (int i = 0; i < tracks.Count; i++)
                if (tracks[i] != null && string.Equals(tracks[i].FilePath, path, StringComparison.OrdinalIgnoreCase) && (best < 0 || Math.Abs(i - index) < Math.Abs(best - index))) best = i;
            return best;
        }
    }
}
