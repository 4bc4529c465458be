using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreZo
{
    // Which plays the ad report counts, when it is run over what each client
    // is billed for.
    public static class AdReportPeriods
    {
        // Where a play is counted depends on who played it. A play by a known
        // client is counted in that client's own billing period; everyone
        // else falls back to the range the report shows.
        public static List<AdPlayRecord> Filter(IEnumerable<AdPlayRecord> records, IEnumerable<BillingClient> clients,
            DateTime today, bool last, DateTime from, DateTime to, out int billingClients, out int otherClients)
        {
            var book = (clients ?? Enumerable.Empty<BillingClient>()).ToList();
            var byName = new Dictionary<string, Tuple<DateTime, DateTime>>(StringComparer.Ordinal);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var unseen = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<AdPlayRecord>();
            foreach (var r in records ?? Enumerable.Empty<AdPlayRecord>())
            {
                if (r == null) continue;
                string key = BillingMath.NameKey(r.Client);
                Tuple<DateTime, DateTime> span;
                if (!byName.TryGetValue(key, out span))
                {
                    // Each name key is looked up once; a null span is cached as well, so unknown
                    // clients are not matched again for every play.
                    var match = AdClientChoices.Match(book, r.Client);
                    if (match != null)
                    {
                        DateTime ps, pe;
                        if (last) BillingMath.LastFinishedPeriod(match, today, out ps, out pe);
                        else BillingMath.PeriodContaining(match, today, out ps, out pe);
                        // The end is the day after the period's last date and compared with <, so
                        // the whole final day counts whatever its time of day.
                        span = new Tuple<DateTime, DateTime>(ps.Date, pe.Date.AddDays(1));
                    }
                    byName[key] = span;
                }
                if (span != null)
                {
                    seen.Add(key);
                    if (r.PlayedAt >= span.Item1 && r.PlayedAt < span.Item2) result.Add(r);
                }
                else
                {
                    unseen.Add(key);
                    // The fallback range is inclusive at both ends, unlike the billing span, so
                    // the caller's to value decides how much of the last day is in.
                    if (r.PlayedAt >= from && r.PlayedAt <= to) result.Add(r);
                }
            }
            // These count distinct name keys, not plays.
            billingClients = seen.Count;
            otherClients = unseen.Count;
            return result.OrderBy(x => x.PlayedAt).ToList();
        }
    }
}
