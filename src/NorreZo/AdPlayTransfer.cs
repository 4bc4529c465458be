using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NorreZo
{
    // Saving AdPlay records to a file and reading them back, for carrying a
    // computer's record over to another one. Records merge by what they are
    // about, not by row.
    public static class AdPlayTransfer
    {
        public const string Extension = "rcads";

        public static void Save(string path, AdPlayExportFile file)
        {
            using (var fs = File.Create(path))
                new XmlSerializer(typeof(AdPlayExportFile)).Serialize(fs, file);
        }

        public static AdPlayExportFile Load(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                AdPlayExportFile file = (AdPlayExportFile)new XmlSerializer(typeof(AdPlayExportFile)).Deserialize(fs);
                // XmlSerializer can yield null for an empty root; that is refused rather than
                // treated as a file with nothing in it.
                if (file == null) throw new InvalidDataException("The file is empty.");
                // Records with no time or no client are dropped here, so Plan and SamePlay never
                // see a null entry or a play at DateTime.MinValue from a loaded file.
                file.Plays = (file.Plays ?? new List<AdPlayRecord>())
                    .Where(p => p != null && p.PlayedAt != DateTime.MinValue && !string.IsNullOrWhiteSpace(p.Client)).ToList();
                return file;
            }
        }

        // Two records are the same play when they are the same event for the
        // same client within a second. A second covers any rounding on the way
        // through a file; more than that and they are different plays.
        public static bool SamePlay(AdPlayRecord a, AdPlayRecord b)
        {
            if (a == null || b == null) return false;
            // The window is strict: exactly one second apart counts as two plays, 0.999 seconds
            // apart as one.
            if (Math.Abs((a.PlayedAt - b.PlayedAt).TotalSeconds) >= 1) return false;
            if (BillingMath.NameKey(a.Client) != BillingMath.NameKey(b.Client)) return false;
            return string.Equals((a.Event ?? "").Trim(), (b.Event ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        // The plan is computed without changing anything, so the form can say
        // what is about to happen before it happens.
        public static AdPlayImportPlan Plan(IEnumerable<AdPlayRecord> existing, AdPlayExportFile file, Func<string, string> clientName)
        {
            var plan = new AdPlayImportPlan();
            var here = (existing ?? Enumerable.Empty<AdPlayRecord>()).Where(r => r != null).ToList();

            // A play within a second of another may fall in the neighbouring
            // second, so the check looks at the second either side as well,
            // not only the exact one.
            var bySecond = new Dictionary<long, List<AdPlayRecord>>();
            Action<AdPlayRecord> note = r =>
            {
                // Whole seconds since year one; plays at 10:00:00.9 and 10:00:01.2 land in
                // neighbouring buckets, which is why three buckets are searched below.
                long key = r.PlayedAt.Ticks / TimeSpan.TicksPerSecond;
                List<AdPlayRecord> list;
                if (!bySecond.TryGetValue(key, out list)) bySecond[key] = list = new List<AdPlayRecord>();
                list.Add(r);
            };
            foreach (var r in here) note(r);

            string computer = string.IsNullOrWhiteSpace(file?.Computer) ? "another computer" : file.Computer.Trim();
            foreach (var p in (file?.Plays ?? new List<AdPlayRecord>()).OrderBy(x => x.PlayedAt))
            {
                var rec = new AdPlayRecord
                {
                    PlayedAt = p.PlayedAt,
                    Client = (clientName != null ? clientName(p.Client) : p.Client)?.Trim() ?? "",
                    Event = p.Event ?? "",
                    File = p.File ?? "",
                    Manual = p.Manual,
                    Source = p.Source ?? "",
                    Note = p.Note ?? "",
                    ImportedFrom = string.IsNullOrWhiteSpace(p.ImportedFrom) ? computer : p.ImportedFrom.Trim()
                };
                long second = rec.PlayedAt.Ticks / TimeSpan.TicksPerSecond;
                bool dup = false;
                for (long s = second - 1; s <= second + 1 && !dup; s++)
                {
                    List<AdPlayRecord> around;
                    if (bySecond.TryGetValue(s, out around) && around.Any(x => SamePlay(x, rec))) dup = true;
                }
                if (dup) { plan.Skipped++; continue; }
                // Each accepted record is bucketed too, so a file holding the same play twice adds
                // it once.
                note(rec);
                plan.Added.Add(rec);
                int n;
                plan.PerClient[rec.Client] = plan.PerClient.TryGetValue(rec.Client, out n) ? n + 1 : 1;
                // First and Last start at the plan's own defaults; only plays that are added move
                // them, skipped ones never do.
                if (rec.PlayedAt < plan.First) plan.First = rec.PlayedAt;
                if (rec.PlayedAt > plan.Last) plan.Last = rec.PlayedAt;
            }
            return plan;
        }

        // Per client, sorted by name so the message does not wobble between runs.
        public static string Summary(AdPlayImportPlan plan)
        {
            return string.Join(", ", plan.PerClient.OrderBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
                .Select(kv => kv.Key + " " + kv.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
