/*
 * Moves clients and catalogue add-ons between computers as an XML file and merges them into the
 * local BillingData. Load drops null or unnamed entries, Existing pairs each incoming client with
 * a local one by shared keys, and Apply then adds a cloned client, overwrites a matched client's
 * billing settings through CopySettings, or leaves it alone, before merging add-ons by name.
 * ClientImportResult counts each outcome for the closing message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NorreZo
{
    // Clients and add-ons, on their way from one computer to another.
    public class ClientExportFile
    {
        /// <summary>
        /// Exported starts as the current time when a file is built; a loaded file replaces it with
        /// the stored value when the XML carries one.
        /// </summary>
        public string Computer = "";
        public DateTime Exported = DateTime.Now;
        public string Version = "";
        public List<BillingClient> Clients = new List<BillingClient>();
        public List<BillingCatalogItem> AddOns = new List<BillingCatalogItem>();
    }

    // What coming in did, for the message at the end.
    public sealed class ClientImportResult
    {
        /// <summary>
        /// Added, Updated and Kept together count every client Apply considered; the add-on counts
        /// cover only new or actually changed entries.
        /// </summary>
        public int Added, Updated, Kept;
        public int AddOnsAdded, AddOnsUpdated;
    }

    public static class ClientTransfer
    {
        public const string Extension = "rcclients";

        public static void Save(string path, ClientExportFile file)
        {
            using (var fs = File.Create(path))
                new XmlSerializer(typeof(ClientExportFile)).Serialize(fs, file);
        }

        public static ClientExportFile Load(string path)
        {
            using (var fs = File.OpenRead(path))
            {
                ClientExportFile file = (ClientExportFile)new XmlSerializer(typeof(ClientExportFile)).Deserialize(fs);
                if (file == null) throw new InvalidDataException("The file is empty.");
                // Filtering here is what lets Apply call Trim on Name without a null check.
                file.Clients = (file.Clients ?? new List<BillingClient>()).Where(c => c != null && !string.IsNullOrWhiteSpace(c.Name)).ToList();
                file.AddOns = (file.AddOns ?? new List<BillingCatalogItem>()).Where(a => a != null && !string.IsNullOrWhiteSpace(a.Name)).ToList();
                return file;
            }
        }

        // A client arrives as a copy of itself, so nothing that was sent can be
        // changed afterwards by whatever is being done with it here.
        public static BillingClient Clone(BillingClient c)
        {
            var x = new XmlSerializer(typeof(BillingClient));
            using (var ms = new MemoryStream())
            {
                x.Serialize(ms, c);
                ms.Position = 0;
                return (BillingClient)x.Deserialize(ms);
            }
        }

        // A client is the same one if any of its keys is shared with the
        // incoming one.
        public static BillingClient Existing(IEnumerable<BillingClient> clients, BillingClient incoming)
        {
            // The first local client sharing any key wins; null entries in the local list are
            // skipped.
            var keys = BillingMath.ClientKeys(incoming);
            return (clients ?? Enumerable.Empty<BillingClient>()).FirstOrDefault(c => c != null && BillingMath.ClientKeys(c).Overlaps(keys));
        }

        // Everything that decides what is billed and how, copied over a
        // client that is already here. The id, the name and the things that
        // belong to this computer — plays done, pending items, what has been
        // billed when — are deliberately left as they are.
        public static void CopySettings(BillingClient from, BillingClient to)
        {
            to.AlternateNames = from.AlternateNames ?? "";
            to.Contact = from.Contact ?? "";
            to.Email = from.Email ?? "";
            to.Phone = from.Phone ?? "";
            to.Address = from.Address ?? "";
            to.Notes = from.Notes ?? "";
            to.Active = from.Active;
            to.Plan = from.Plan;
            to.FlatRate = from.FlatRate;
            to.PerPlayRate = from.PerPlayRate;
            to.IncludedPlays = from.IncludedPlays;
            to.HasPodcastRate = from.HasPodcastRate;
            to.PodcastRate = from.PodcastRate;
            to.TargetPlays = from.TargetPlays;
            to.Period = from.Period;
            to.PeriodStart = from.PeriodStart;
            to.DueDays = from.DueDays;
            to.HasContract = from.HasContract;
            to.ContractStart = from.ContractStart;
            to.ContractEnd = from.ContractEnd;
            // Media lines are copied one by one so the two clients never share line objects.
            to.MediaItems = (from.MediaItems ?? new List<BillingLineItem>()).Select(l => l.Copy()).ToList();
            to.BillInAdvance = from.BillInAdvance;
            to.ContractDiscountKind = from.ContractDiscountKind;
            to.ContractDiscountValue = from.ContractDiscountValue;
            to.ContractDiscountLabel = from.ContractDiscountLabel ?? "";
            to.InvoicePlays = from.InvoicePlays;
            to.Type = from.Type;
            to.ShowPayableTo = from.ShowPayableTo;
            to.ShowValue = from.ShowValue;
        }

        // New add-ons go on to the end of the catalogue; the ones already
        // there keep their place.
        public static ClientImportResult Apply(BillingData data, ClientExportFile file, ICollection<BillingClient> picked, bool updateExisting)
        {
            var r = new ClientImportResult();
            // A null picked imports every client in the file; otherwise only those the collection
            // reports as contained.
            foreach (var inc in file.Clients.Where(c => picked == null || picked.Contains(c)))
            {
                var keep = Existing(data.Clients, inc);
                if (keep == null)
                {
                    var c = Clone(inc);
                    // The clone gets a fresh 32-digit hex id when its own is blank or already
                    // taken here, keeping ids unique within data.Clients.
                    if (string.IsNullOrWhiteSpace(c.Id) || data.Clients.Any(k => k.Id == c.Id)) c.Id = Guid.NewGuid().ToString("N");
                    c.Name = c.Name.Trim();
                    // Only unbilled pending items travel, each copied with BilledInvoice cleared
                    // so none points at an invoice from the other computer.
                    c.PendingItems = (c.PendingItems ?? new List<BillingPendingItem>()).Where(p => !p.Billed)
                        .Select(p => { var d = p.Copy(); d.BilledInvoice = ""; return d; }).ToList();
                    data.Clients.Add(c);
                    r.Added++;
                }
                else if (updateExisting)
                {
                    string newName = inc.Name.Trim();
                    // The incoming name is taken only when no other local client has the same name
                    // key; otherwise the old name stays, so an update never leaves two clients
                    // reading as one name.
                    if (!data.Clients.Any(c => !ReferenceEquals(c, keep) && BillingMath.NameKey(c.Name) == BillingMath.NameKey(newName))) keep.Name = newName;
                    CopySettings(inc, keep);
                    r.Updated++;
                }
                else r.Kept++;
            }

            // Add-ons match by trimmed name ignoring case; an existing one keeps its own name and
            // its place in the list.
            data.Settings.Catalog = data.Settings.Catalog ?? new List<BillingCatalogItem>();
            foreach (var item in file.AddOns)
            {
                var have = data.Settings.Catalog.FirstOrDefault(x => string.Equals((x.Name ?? "").Trim(), item.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                // With updateExisting, a matched add-on is overwritten only when one of its five
                // price and billing fields differs, so AddOnsUpdated counts real changes; without
                // it, matched add-ons are never touched.
                if (have == null)
                {
                    data.Settings.Catalog.Add(new BillingCatalogItem
                    {
                        Name = item.Name.Trim(),
                        DefaultPrice = item.DefaultPrice,
                        Repeats = item.Repeats,
                        Charge = item.Charge,
                        FlatPrice = item.FlatPrice,
                        BillWhen = item.BillWhen
                    });
                    r.AddOnsAdded++;
                }
                else if (updateExisting && (have.DefaultPrice != item.DefaultPrice || have.Charge != item.Charge
                    || have.FlatPrice != item.FlatPrice || have.BillWhen != item.BillWhen || have.Repeats != item.Repeats))
                {
                    have.DefaultPrice = item.DefaultPrice;
                    have.Repeats = item.Repeats;
                    have.Charge = item.Charge;
                    have.FlatPrice = item.FlatPrice;
                    have.BillWhen = item.BillWhen;
                    r.AddOnsUpdated++;
                }
            }
            return r;
        }
    }
}
