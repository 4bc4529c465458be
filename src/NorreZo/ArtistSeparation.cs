/*
 * Orders a run of records so that no artist comes back too soon, keeping fixed items in their
 * slots and drawing the rest at random into the free slots. Plan repeats randomized attempts,
 * loosening each artist's spacing step by step through FairShares, and keeps the order with the
 * fewest forced picks. Spacing sets each artist's required gap, Length turns durations into
 * positions on the timeline, and the two gap methods replay a finished order to measure what was
 * achieved. lastStart carries earlier start times on the same clock, which begins at 0 with the
 * first item, so separation continues from what was already played.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreZo
{
    public static class ArtistSeparation
    {
        /// <summary>
        /// Fixed items keep their slot and never count toward separation; an empty Key means the
        /// item has no artist to keep apart and may go anywhere.
        /// </summary>
        public sealed class Item
        {
            public double Seconds;
            public bool Fixed;
            public string Key = "";
            public string Artist = "";
            public object Tag;
        }

        /// <summary>
        /// Breaks counts slots where nothing met its spacing and an item was forced in;
        /// BrokenArtists lists each forced artist once per attempt.
        /// </summary>
        public sealed class Result
        {
            public List<Item> Order = new List<Item>();
            public int Breaks;
            public List<string> BrokenArtists = new List<string>();
            public Dictionary<string, double> Spread = new Dictionary<string, double>(StringComparer.Ordinal);
            public Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public const double UnknownLengthSeconds = 210;

        private static readonly double[] FairShares = new double[] { 0.95, 0.90, 0.85, 0.80, 0.70, 0.60 };

        // An artist may hold this share of the spell between their records,
        // and past that the separation waters down.
        public static Dictionary<string, double> Spacing(IList<Item> items, double separationSeconds, double share)
        {
            double total = items.Sum(x => Length(x.Seconds));
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (Item item in items)
            {
                if (!item.Fixed && item.Key.Length > 0)
                {
                    int c;
                    counts[item.Key] = counts.TryGetValue(item.Key, out c) ? c + 1 : 1;
                }
            }
            var spacing = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, int> kv in counts)
                spacing[kv.Key] = Math.Min(separationSeconds, share * total / kv.Value);
            return spacing;
        }

        // A length that did not come through is treated as a usual song rather
        // than as nothing: an artist would otherwise read as free immediately
        // after playing a record whose length is unknown.
        public static double Length(double seconds)
        {
            return seconds > 1 ? seconds : UnknownLengthSeconds;
        }

        public static Result Plan(IList<Item> items, double separationSeconds, IDictionary<string, double> lastStart, Random random, int attempts = 40)
        {
            Result best = null;
            double[] fairShares = FairShares;
            for (int s = 0; s < fairShares.Length; s++)
            {
                Dictionary<string, double> sepOf = Spacing(items, separationSeconds, fairShares[s]);
                int tries = 0;
                // Each share gets up to attempts random orders, at least one, stopping at the
                // first with no breaks; best is kept across shares, so a looser share replaces it
                // only by breaking less.
                while (tries < Math.Max(1, attempts))
                {
                    Result result = Attempt(items, sepOf, lastStart, random);
                    if (best == null || result.Breaks < best.Breaks) best = result;
                    if (best.Breaks != 0) { tries++; continue; }
                    break;
                }
                if (best.Breaks == 0) break;
            }
            Dictionary<string, double> gaps = ShortestGapByArtist(best.Order, lastStart);
            // Attempt never fills Names, so it is built here for every non-fixed keyed item, from
            // the artist text or the key when that is empty.
            foreach (Item item in items)
            {
                if (!item.Fixed && item.Key.Length > 0 && !best.Names.ContainsKey(item.Key))
                {
                    best.Names[item.Key] = (item.Artist.Length > 0 ? item.Artist : item.Key);
                }
            }
            // Spread lists only artists whose spacing was already cut below the full separation at
            // the largest share and whose achieved gap also fell short; the 0.5-second slack
            // absorbs floating-point drift.
            Dictionary<string, double> spacing = Spacing(items, separationSeconds, FairShares[0]);
            foreach (KeyValuePair<string, double> kv in gaps)
            {
                double want;
                if (kv.Value >= separationSeconds - 0.5 || !spacing.TryGetValue(kv.Key, out want) || want >= separationSeconds - 0.5) continue;
                best.Spread[kv.Key] = kv.Value;
            }
            return best;
        }

        /// <summary>
        /// Lays items out as Attempt does: each starts at the sum of Length of everything before
        /// it, fixed items advance the clock without being tracked, and gaps run between
        /// consecutive starts, including from a lastStart entry. An artist heard once with no
        /// earlier start gets no entry.
        /// </summary>
        public static Dictionary<string, double> ShortestGapByArtist(IList<Item> order, IDictionary<string, double> lastStart = null)
        {
            var last = new Dictionary<string, double>(StringComparer.Ordinal);
            if (lastStart != null)
            {
                foreach (KeyValuePair<string, double> kv in lastStart) last[kv.Key] = kv.Value;
            }
            var shortest = new Dictionary<string, double>(StringComparer.Ordinal);
            double pos = 0;
            foreach (Item item in order)
            {
                if (!item.Fixed && item.Key.Length > 0)
                {
                    double before;
                    if (last.TryGetValue(item.Key, out before))
                    {
                        double gap;
                        shortest[item.Key] = Math.Min(shortest.TryGetValue(item.Key, out gap) ? gap : double.MaxValue, pos - before);
                    }
                    last[item.Key] = pos;
                }
                pos += Length(item.Seconds);
            }
            return shortest;
        }

        private static Result Attempt(IList<Item> items, Dictionary<string, double> sepOf, IDictionary<string, double> lastStart, Random random)
        {
            var result = new Result();
            // left counts the pool per key, with keyless items counted together under the empty
            // key.
            List<Item> pool = (from x in items where !x.Fixed select x).ToList();
            var last = new Dictionary<string, double>(StringComparer.Ordinal);
            if (lastStart != null)
            {
                foreach (KeyValuePair<string, double> kv in lastStart) last[kv.Key] = kv.Value;
            }
            var left = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (Item item in pool)
            {
                int c;
                left[item.Key] = left.TryGetValue(item.Key, out c) ? c + 1 : 1;
            }
            var broken = new HashSet<string>(StringComparer.Ordinal);
            double t = 0;
            foreach (Item item in items)
            {
                Item chosenNow;
                if (item.Fixed)
                {
                    chosenNow = item;
                }
                else
                {
                    // sepOf has an entry for every keyed pool item because Spacing counts the same
                    // non-fixed items.
                    List<Item> fitting = pool.Where(x =>
                    {
                        double before;
                        return x.Key.Length == 0 || !last.TryGetValue(x.Key, out before) || t - before >= sepOf[x.Key];
                    }).ToList();
                    if (fitting.Count > 0)
                    {
                        // Each fitting item weighs as much as its artist still has left, so an
                        // artist with 3 records waiting holds 3 items of weight 3, 9 in all,
                        // against 1 for a one-record artist. The walk subtracts weights until r
                        // drops below zero; the last item is only a default.
                        int total = fitting.Sum(x => (x.Key.Length == 0 ? 1 : left[x.Key]));
                        int r = random.Next(total);
                        Item drawn = fitting[fitting.Count - 1];
                        foreach (Item pick in fitting)
                        {
                            r -= (pick.Key.Length == 0 ? 1 : left[pick.Key]);
                            if (r < 0)
                            {
                                drawn = pick;
                                break;
                            }
                        }
                        chosenNow = drawn;
                    }
                    else
                    {
                        // Nothing fits only when every pool item has a key already in last, so
                        // these lookups cannot miss. The forced pick prefers the artist heard
                        // longest ago, then the one with most records left, and breaks remaining
                        // ties at random.
                        double oldest = pool.Min(x => last[x.Key]);
                        List<Item> candidates = (from x in pool where last[x.Key] <= oldest + 0.001 select x).ToList();
                        int most = candidates.Max(x => left[x.Key]);
                        candidates = (from x in candidates where left[x.Key] == most select x).ToList();
                        chosenNow = candidates[random.Next(candidates.Count)];
                        result.Breaks++;
                        if (broken.Add(chosenNow.Key)) result.BrokenArtists.Add(chosenNow.Artist.Length > 0 ? chosenNow.Artist : chosenNow.Key);
                    }
                    pool.Remove(chosenNow);
                    left[chosenNow.Key]--;
                    if (chosenNow.Key.Length > 0) last[chosenNow.Key] = t;
                }
                result.Order.Add(chosenNow);
                t += Length(chosenNow.Seconds);
            }
            return result;
        }

        /// <summary>
        /// Same replay as ShortestGapByArtist reduced to one minimum over all artists;
        /// double.MaxValue means no artist repeats.
        /// </summary>
        public static double ShortestGap(IList<Item> order, IDictionary<string, double> lastStart = null)
        {
            var last = new Dictionary<string, double>(StringComparer.Ordinal);
            if (lastStart != null)
            {
                foreach (KeyValuePair<string, double> kv in lastStart) last[kv.Key] = kv.Value;
            }
            double pos = 0;
            double small = double.MaxValue;
            foreach (Item item in order)
            {
                if (!item.Fixed && item.Key.Length > 0)
                {
                    double before;
                    if (last.TryGetValue(item.Key, out before))
                    {
                        small = Math.Min(small, pos - before);
                    }
                    last[item.Key] = pos;
                }
                pos += Length(item.Seconds);
            }
            return small;
        }
    }
}
