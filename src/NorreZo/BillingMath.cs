/*
 * Static helpers for a station's billing: rounding and formatting money, seeding the add-on
 * catalog, numbering invoices, finding billing periods, matching aired plays to clients, turning
 * plays into priced lines and totals, rendering an invoice as plain text, HTML or clipboard HTML,
 * and loading and saving the data file. Plays picked by PlaysFor over a range from
 * PeriodContaining become lines through AirplayLines, and Totals sums them. InvoiceText and
 * InvoiceHtml build the same sections in the same order from shared pieces such as HeaderLines,
 * BillToLines and LineDetailText. Load fills in null lists and catalog defaults, and Save writes
 * through a temporary file and then rotates backups. The only shared state is the invariant
 * culture field C, used for all number and date text.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using NAudio.Lame;
using NAudio.Wave;
using TagLib;
using File = System.IO.File;
using Form = System.Windows.Forms.Form;
using Timer = System.Windows.Forms.Timer;

namespace NorreZo
{
    /// <summary>
    /// All members are static and keep no state of their own; every number and date is formatted
    /// with the invariant culture C, so output does not change with the machine's regional
    /// settings.
    /// </summary>
    public static class BillingMath
    {
        /// <summary>
        /// IsPodcast compares a hand entry's source against this after trimming and ignoring case.
        /// </summary>
        public const string PodcastSource = "Podcast";

        /// <summary>
        /// Rounds to cents with halves going away from zero, so 2.345 gives 2.35 and -2.345 gives
        /// -2.35, where the default banker's rounding would give 2.34.
        /// </summary>
        public static decimal Money(decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        public static string Dollars(decimal value)
        {
            // The sign is written before the dollar sign and the digits come from the absolute
            // rounded value, so -1234.5 prints as "-$1,234.50".
            return (value < 0 ? "-$" : "$") + Math.Abs(Money(value)).ToString("#,##0.00", C);
        }

        public static string Quantity(decimal value)
        {
            // Math.Round here only tests whether the value is whole: 3 prints as "3", 2.5 as
            // "2.5", and 1.234 as "1.23".
            decimal r = Math.Round(value);
            return (value == r) ? ((long)r).ToString(C) : value.ToString("0.##", C);
        }

        /// <summary>An empty catalog gets the common starting points, all priced at zero.</summary>
        public static void AddDefaultCatalog(BillingSettings s)
        {
            // A null catalog is replaced with an empty list so the count check below cannot throw.
            if (s.Catalog == null) s.Catalog = new List<BillingCatalogItem>();
            // Any existing item stops the seeding, so defaults a user has deleted come back only
            // once the catalog is completely empty.
            if (s.Catalog.Count > 0) return;
            s.Catalog.Add(new BillingCatalogItem { Name = "Website homepage ad", DefaultPrice = 0M, Repeats = true });
            s.Catalog.Add(new BillingCatalogItem { Name = "Social media post", DefaultPrice = 0M, Repeats = true });
            s.Catalog.Add(new BillingCatalogItem { Name = "Other", DefaultPrice = 0M, Repeats = false });
        }

        /// <summary>A remote broadcast bills once per event, never monthly. If no per-event
        /// remote item exists, an item named "Remote event" is switched to per-event,
        /// or a new one is added ahead of "Other".</summary>
        public static void EnsureRemoteEvent(BillingSettings s)
        {
            // Load calls this right after AddDefaultCatalog, so a freshly seeded catalog ends up
            // with "Remote event" placed between "Social media post" and "Other".
            if (s.Catalog == null) s.Catalog = new List<BillingCatalogItem>();
            // Any per-event item whose name contains "remote" anywhere, in any case, already
            // satisfies the rule, and the catalog is left untouched.
            if (s.Catalog.Any(c => c != null && c.Charge == AddOnCharge.PerEvent
                && (c.Name ?? "").IndexOf("remote", StringComparison.OrdinalIgnoreCase) >= 0)) return;
            // Only an exact name match, after trimming and ignoring case, is converted in place,
            // which keeps its price and other settings.
            var existing = s.Catalog.FirstOrDefault(c => string.Equals(((c == null ? null : c.Name) ?? "").Trim(),
                "Remote event", StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.Charge = AddOnCharge.PerEvent;
                existing.Repeats = false;
                return;
            }

            // Finds "Other" ignoring case but without trimming, so the new item goes just ahead of
            // it and "Other" stays last; if there is no such item, the new one is appended.
            int before = s.Catalog.FindIndex(c => string.Equals(c == null ? null : c.Name, "Other",
                StringComparison.OrdinalIgnoreCase));
            var item = new BillingCatalogItem { Name = "Remote event", DefaultPrice = 0M,
                Repeats = false, Charge = AddOnCharge.PerEvent,
                BillWhen = PendingBillWhen.BeforeEvent };
            if (before >= 0) s.Catalog.Insert(before, item); else s.Catalog.Add(item);
        }

        /// <summary>3-8 letters and digits, nothing that would break a filename or a URL.</summary>
        public static bool ValidPrefix(string prefix, out string problem)
        {
            // A null prefix is treated as empty, and surrounding spaces are trimmed before the
            // length is checked.
            string p = (prefix ?? "").Trim();
            // On success the out message is the empty string rather than null.
            problem = "";
            if (p.Length < 3 || p.Length > 8) { problem = "The invoice prefix must be 3 to 8 characters."; return false; }
            // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII.
            if (!p.All(char.IsLetterOrDigit)) { problem = "The invoice prefix can use only letters and numbers."; return false; }
            return true;
        }

        /// <summary>The next number in the year's series, skipping anything already taken.</summary>
        public static string NextNumber(BillingSettings s, int year, IEnumerable<string> numbersInUse)
        {
            // Numbers in use are trimmed and upper-cased, and blanks are dropped; FormatNumber
            // also upper-cases the prefix, so the lookup matches whatever the case of stored
            // numbers.
            var taken = new HashSet<string>((numbersInUse ?? Enumerable.Empty<string>())
                .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim().ToUpperInvariant()), StringComparer.Ordinal);
            // Counting up from 1 returns the lowest free number, so gaps get filled: with 0001,
            // 0002 and 0004 taken, the result ends in 0003.
            int n = 1;
            while (taken.Contains(FormatNumber(s.Prefix, year, n))) n++;
            return FormatNumber(s.Prefix, year, n);
        }

        public static string FormatNumber(string prefix, int year, int n)
        {
            // Gives the prefix, the year, a dash, then the number padded to at least four digits;
            // numbers above 9999 print in full.
            return (prefix ?? "").Trim().ToUpperInvariant() + year.ToString(C) + "-"
                + n.ToString(n > 9999 ? "0" : "0000", C);
        }

        /// <summary>The billing period containing the given day, as inclusive dates.
        /// Weekly and every-two-weeks count in whole weeks from the anchor; monthly and
        /// quarterly periods start on the anchor's day of the month.</summary>
        public static void PeriodContaining(BillingClient c, DateTime day, out DateTime from, out DateTime to)
        {
            // With no client, the anchor is the first of the day's month and the period kind is
            // monthly, which yields the calendar month.
            var d = day.Date;
            var start = (c != null ? c.PeriodStart : new DateTime(d.Year, d.Month, 1)).Date;
            var kind = c != null ? c.Period : BillingPeriodKind.Monthly;
            if (kind == BillingPeriodKind.Weekly || kind == BillingPeriodKind.EveryTwoWeeks)
            {
                int step = (kind == BillingPeriodKind.Weekly) ? 7 : 14;
                // Flooring the whole-day difference also handles days before the anchor, because a
                // negative quotient floors down. Example: weekly with the day ten days after the
                // anchor gives index 1, so the period runs from anchor+7 to anchor+13.
                int index = (int)Math.Floor((d - start).TotalDays / step);
                from = start.AddDays((long)index * step);
                to = from.AddDays(step - 1);
                return;
            }
            int months = (kind == BillingPeriodKind.Quarterly) ? 3 : 1;
            int anchorDay = start.Day;
            // Counts whole months from the anchor month to the day's month and divides by the
            // period length in months, flooring so that earlier months give negative indexes.
            int i = (int)Math.Floor(((d.Year - start.Year) * 12 + d.Month - start.Month) / (double)months);
            from = MonthDay(start.Year, start.Month, i * months, anchorDay);
            // If the day falls earlier in its month than the anchor day, the computed start is
            // still ahead of it, so the index steps back one period. Example: anchor on the 31st
            // and the day is March 1 in a non-leap year. Index 2 gives March 31, which is after
            // the day, so the start moves back to February 28 and the period ends March 30.
            if (from > d) { i--; from = MonthDay(start.Year, start.Month, i * months, anchorDay); }
            var next = MonthDay(start.Year, start.Month, (i + 1) * months, anchorDay);
            // Guard that moves forward one period when the following start has already been
            // reached.
            if (next <= d) { from = next; next = MonthDay(start.Year, start.Month, (i + 2) * months, anchorDay); }
            // The end is the day before the next start, so consecutive periods meet with no gap
            // and no overlap, even when month lengths clip the anchor day.
            to = next.AddDays(-1);
        }

        /// <summary>The period that finished before the one containing today.</summary>
        public static void LastFinishedPeriod(BillingClient c, DateTime today, out DateTime from, out DateTime to)
        {
            DateTime currentFrom, currentTo;
            // The day before the current start always falls in the previous period, and looking
            // that day up lets PeriodContaining handle uneven month lengths instead of subtracting
            // a fixed number of days.
            PeriodContaining(c, today, out currentFrom, out currentTo);
            PeriodContaining(c, currentFrom.AddDays(-1), out from, out to);
        }

        private static DateTime MonthDay(int year, int month, int addMonths, int day)
        {
            // Months are added to the first of the month, so AddMonths never clips a day. The
            // anchor day is then applied and clipped to the month's length, so day 31 in a 30-day
            // month gives the 30th.
            var first = new DateTime(year, month, 1).AddMonths(addMonths);
            return first.AddDays(Math.Min(day, DateTime.DaysInMonth(first.Year, first.Month)) - 1);
        }

        public static string PeriodText(BillingPeriodKind k)
        {
            // Monthly and any value not listed map to "Monthly"; callers lowercase the text when
            // placing it inside a sentence.
            switch (k)
            {
                case BillingPeriodKind.Weekly: return "Weekly";
                case BillingPeriodKind.EveryTwoWeeks: return "Every 2 weeks";
                case BillingPeriodKind.Quarterly: return "Every 3 months";
                default: return "Monthly";
            }
        }

        public static string PlanText(BillingPlan p)
        {
            // FlatRate and any value not listed both show as "Flat rate".
            switch (p)
            {
                case BillingPlan.PerPlay: return "Pay per play";
                case BillingPlan.FlatWithPlays: return "Flat rate with included plays";
                default: return "Flat rate";
            }
        }

        /// <summary>How the charge is worked out, in full and in order. Spelling
        /// out what the rate covers is the best insurance against a dispute.</summary>
        public static string PlanDescription(BillingClient c)
        {
            // The client must not be null. Example: FlatWithPlays at 500, monthly, 20 included and
            // 15 a play gives "Flat rate $500.00 (monthly) including 20 plays, then $15.00 a
            // play".
            switch (c.Plan)
            {
                case BillingPlan.PerPlay:
                    return "Pay per play: " + Dollars(c.PerPlayRate) + " a play";
                case BillingPlan.FlatWithPlays:
                    return "Flat rate " + Dollars(c.FlatRate) + " (" + PeriodText(c.Period).ToLowerInvariant()
                        + ") including " + c.IncludedPlays + " plays, then " + Dollars(c.PerPlayRate) + " a play";
                default:
                    return "Flat rate " + Dollars(c.FlatRate) + " (" + PeriodText(c.Period).ToLowerInvariant() + ")";
            }
        }

        /// <summary>The term the client is on, counting from the invoice date. -1 means
        /// "not set" and falls back to the station default, so a client bills 30 days by
        /// default without the rep having typed anything, while 0 genuinely means due now.</summary>
        public static int DueDaysFor(BillingClient c, BillingSettings s)
        {
            // The station default is also kept at zero or above, and with no settings at all the
            // term is 30 days.
            if (c == null || c.DueDays < 0) return Math.Max(0, s != null ? s.DueDays : 30);
            return c.DueDays;
        }

        /// <summary>
        /// Lowercases the name and keeps only letters and digits, so "Main St. Bakery" and "main st
        /// bakery" both become "mainstbakery".
        /// </summary>
        public static string NameKey(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in (name ?? "").ToLowerInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Keys come from the main name plus the alternate names, which can be separated by commas,
        /// semicolons or line breaks. A null client gives an empty set, so PlaysFor then matches
        /// nothing.
        /// </summary>
        public static HashSet<string> ClientKeys(BillingClient c)
        {
            var keys = new HashSet<string>(StringComparer.Ordinal);
            if (c == null) return keys;
            string k = NameKey(c.Name);
            // Names made only of spaces or punctuation produce an empty key and are left out, so a
            // play with a blank client name can never match.
            if (k.Length > 0) keys.Add(k);
            foreach (string a in (c.AlternateNames ?? "").Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string key = NameKey(a);
                if (key.Length > 0) keys.Add(key);
            }
            return keys;
        }

        /// <summary>Plays that count toward a client and fall inside a date range. The
        /// client's own and alternate names are matched ignoring case, spaces and
        /// punctuation, and hand entries go through the same matching.</summary>
        public static List<AdPlayRecord> PlaysFor(BillingClient c, IEnumerable<AdPlayRecord> records,
            DateTime from, DateTime to)
        {
            var keys = ClientKeys(c);
            // The end is midnight after the last day and is exclusive, so a play at any time on
            // the last day still counts.
            DateTime start = from.Date, end = to.Date.AddDays(1);
            // Null records and null entries are skipped, and the result is sorted by air time.
            return (records ?? Enumerable.Empty<AdPlayRecord>())
                .Where(r => r != null && r.PlayedAt >= start && r.PlayedAt < end
                    && keys.Contains(NameKey(r.Client)))
                .OrderBy(r => r.PlayedAt).ToList();
        }

        /// <summary>True for a hand entry whose source is Podcast.</summary>
        public static bool IsPodcast(AdPlayRecord r)
        {
            // Only hand entries count as podcasts; a logged play whose source reads Podcast is
            // treated as airtime.
            return r != null && r.Manual && string.Equals((r.Source ?? "").Trim(), PodcastSource, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Podcast plays on an invoice without a podcast rate still count toward
        /// the period's plays, and are billed with the airtime.</summary>
        public static List<BillingLineItem> AirplayLines(BillingClient c, IList<AdPlayRecord> plays)
        {
            // Sorting by air time matters for FlatWithPlays below, where the earliest plays are
            // the included ones.
            var list = (plays ?? new List<AdPlayRecord>()).Where(p => p != null).OrderBy(p => p.PlayedAt).ToList();
            int total = list.Count;
            int podcasts = list.Count(IsPodcast);
            // With no podcast rate, or no podcast plays, the count-only overload bills every play
            // at airtime rates; the client must not be null.
            if (!c.HasPodcastRate || podcasts == 0) return AirplayLines(c, total);

            decimal podRate = c.PodcastRate;
            var lines = new List<BillingLineItem>();
            string basis = PeriodText(c.Period).ToLowerInvariant();
            switch (c.Plan)
            {
                // Example: 10 plays, 3 of them podcasts, gives 7 at the per-play rate and 3 at the
                // podcast rate. If every play is a podcast, the airtime line is left out.
                case BillingPlan.PerPlay:
                    if (total - podcasts > 0) lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Airplay: " + (total - podcasts) + " play" + ((total - podcasts) == 1 ? "" : "s"),
                        Quantity = total - podcasts, UnitPrice = c.PerPlayRate });
                    lines.Add(new BillingLineItem { IsAirplay = true, Description = "Podcast ads: " + podcasts,
                        Quantity = podcasts, UnitPrice = podRate });
                    break;
                case BillingPlan.FlatWithPlays:
                    lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Airtime, flat rate (" + basis + ", includes " + c.IncludedPlays + " plays; " + total + " aired)",
                        Quantity = 1, UnitPrice = c.FlatRate });
                    // The earliest plays are the included ones; later podcast plays are billed at the podcast rate.
                    var extras = list.Skip(Math.Max(0, c.IncludedPlays)).ToList();
                    int pe = extras.Count(IsPodcast), re = extras.Count - pe;
                    if (re > 0) lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Extra plays beyond " + c.IncludedPlays, Quantity = re, UnitPrice = c.PerPlayRate });
                    if (pe > 0) lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Extra podcast ads beyond " + c.IncludedPlays, Quantity = pe, UnitPrice = podRate });
                    break;
                // A pure flat rate does not change with the podcast plays, so the count-only
                // overload is used.
                default:
                    return AirplayLines(c, total);
            }
            return lines;
        }

        public static List<BillingLineItem> AirplayLines(BillingClient c, int plays)
        {
            // The play count shows up only in descriptions and in extra-play quantities; a flat
            // line always has quantity 1.
            var lines = new List<BillingLineItem>();
            string basis = PeriodText(c.Period).ToLowerInvariant();
            switch (c.Plan)
            {
                case BillingPlan.PerPlay:
                    // The per-play line is added even at zero plays, giving a zero-amount line.
                    lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Airplay: " + plays + " play" + (plays == 1 ? "" : "s"),
                        Quantity = plays, UnitPrice = c.PerPlayRate });
                    break;
                case BillingPlan.FlatWithPlays:
                    lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Airtime, flat rate (" + basis + ", includes " + c.IncludedPlays + " plays; " + plays + " aired)",
                        Quantity = 1, UnitPrice = c.FlatRate });
                    // Example: 20 included and 23 aired gives 3 extras at the per-play rate; 15
                    // aired gives none, and only the flat line appears.
                    int extra = Math.Max(0, plays - Math.Max(0, c.IncludedPlays));
                    if (extra > 0) lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Extra plays beyond " + c.IncludedPlays, Quantity = extra, UnitPrice = c.PerPlayRate });
                    break;
                default:
                    // The FlatRate plan, and any plan not listed, bills one flat line whatever the
                    // play count.
                    lines.Add(new BillingLineItem { IsAirplay = true,
                        Description = "Airtime, flat rate (" + basis + "; " + plays + " play" + (plays == 1 ? "" : "s") + " aired)",
                        Quantity = 1, UnitPrice = c.FlatRate });
                    break;
            }
            return lines;
        }

        public static void Totals(IEnumerable<BillingLineItem> lines, BillingDiscountKind kind, decimal value,
            out decimal subtotal, out decimal discount, out decimal total)
        {
            // The subtotal is the rounded sum of each line's Amount; null lines give zero.
            subtotal = Money((lines ?? Enumerable.Empty<BillingLineItem>()).Sum(l => l.Amount));
            discount = 0;
            // A negative amount discount becomes zero, and a percentage is clamped to 0–100.
            // Example: a 250.00 subtotal with 10% gives 25.00 off and a total of 225.00.
            if (kind == BillingDiscountKind.Amount) discount = Money(Math.Max(0, value));
            else if (kind == BillingDiscountKind.Percent) discount = Money(subtotal * Math.Min(100, Math.Max(0, value)) / 100);
            // A discount larger than the subtotal is cut back to it, so the total never goes below
            // zero: 300 off a 250.00 subtotal leaves 0.00.
            if (discount > subtotal) discount = subtotal;
            total = Money(subtotal - discount);
        }

        public static string DiscountLabel(BillingInvoice inv)
        {
            // A reason starting with "Proposal " (matched with case) is shown as the whole label,
            // with no "Courtesy discount" wording.
            if ((inv.DiscountReason ?? "").StartsWith("Proposal ", StringComparison.Ordinal))
                return inv.DiscountReason.Trim();
            // Otherwise the label reads, for example, "Courtesy discount (10%) — reason"; the
            // percentage appears only for percent discounts, and the reason only when one is
            // given.
            return (inv.DiscountKind == BillingDiscountKind.Percent
                ? "Courtesy discount (" + inv.DiscountValue.ToString("0.##", C) + "%)" : "Courtesy discount")
                + (string.IsNullOrWhiteSpace(inv.DiscountReason) ? "" : " — " + inv.DiscountReason.Trim());
        }

        public static bool IsOverdue(BillingInvoice inv, DateTime today)
        {
            // Only unpaid invoices with a positive total can be overdue, and only from the day
            // after the due date, so an invoice is not overdue on the due date itself.
            return inv != null && inv.Status == BillingInvoiceStatus.Unpaid && inv.Total > 0 && today.Date > inv.DueDate.Date;
        }

        public static string StatusText(BillingInvoice inv, DateTime today)
        {
            if (inv == null) return "";
            // Paid, void and replaced are checked before the total, so a paid zero-total invoice
            // still reads "Paid" with its date.
            if (inv.Status == BillingInvoiceStatus.Paid) return "Paid " + inv.PaidOn.ToString("MM/dd/yyyy", C);
            if (inv.Status == BillingInvoiceStatus.Void) return "Void";
            if (inv.Status == BillingInvoiceStatus.Replaced) return "Replaced";
            // An unpaid invoice with a zero total reads "No charge", never "Unpaid" or "OVERDUE".
            if (inv.Total == 0) return "No charge";
            return IsOverdue(inv, today) ? "OVERDUE" : "Unpaid";
        }

        /// <summary>The station block as printed lines, so the preview, the print and the
        /// emailed HTML cannot drift apart.</summary>
        public static List<string> HeaderLines(BillingSettings s)
        {
            var lines = new List<string>();
            string who = (s.StationName ?? "").Trim(), cl = (s.CallLetters ?? "").Trim();
            // The name and call letters are combined as "Name (CALL)" when both exist; if only one
            // is set, it stands alone.
            if (who.Length > 0 || cl.Length > 0) lines.Add(who.Length > 0 && cl.Length > 0 ? who + " (" + cl + ")" : who + cl);
            // Carriage returns are removed before splitting, so addresses typed with CRLF or LF
            // both split cleanly, and blank lines are dropped.
            foreach (string l in (s.Address ?? "").Replace("\r", "").Split('\n'))
                if (l.Trim().Length > 0) lines.Add(l.Trim());
            // Phone, email and website are joined on one line with middle dots, skipping any that
            // are blank.
            string contact = string.Join(" · ", new[] { s.Phone, s.Email, s.Website }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
            if (contact.Length > 0) lines.Add(contact);
            return lines;
        }

        public static List<string> BillToLines(BillingInvoice inv)
        {
            var lines = new List<string>();
            // The client name is always the first line; the contact follows with an "Attn:"
            // prefix.
            lines.Add(inv.ClientName);
            if (!string.IsNullOrWhiteSpace(inv.ClientContact)) lines.Add("Attn: " + inv.ClientContact.Trim());
            foreach (string l in (inv.ClientAddress ?? "").Replace("\r", "").Split('\n'))
                if (l.Trim().Length > 0) lines.Add(l.Trim());
            string contact = string.Join(" · ", new[] { inv.ClientPhone, inv.ClientEmail }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
            if (contact.Length > 0) lines.Add(contact);
            return lines;
        }

        public static string LineAmountText(BillingLineItem l)
        {
            // Included lines show the word "Included" in place of an amount.
            return l.IsIncluded ? "Included" : Dollars(l.Amount);
        }

        /// <summary>What an add-on is on this invoice and why.</summary>
        public static string LineNote(BillingLineItem l)
        {
            // Airplay lines get no note; otherwise included comes first, then add-ons for this
            // invoice only, then repeating ones.
            if (l == null || l.IsAirplay) return "";
            if (l.IsIncluded) return "Included in package";
            if (!l.Repeats) return "Added this invoice only";
            return "Added for this client";
        }

        /// <summary>Quantity × price for the detail column, plus the why.</summary>
        public static string LineDetailText(BillingLineItem l)
        {
            // No arithmetic is shown for included lines or a quantity of 1. A flat-priced line
            // reads "3 for $50.00", and a unit-priced one reads "3 × $50.00".
            string calc = l.IsIncluded || l.Quantity == 1 ? "" :
                (l.FlatPrice ? Quantity(l.Quantity) + " for " + Dollars(l.UnitPrice)
                    : Quantity(l.Quantity) + " × " + Dollars(l.UnitPrice));
            string note = LineNote(l);
            if (note.Length == 0) return calc;
            // Example: a one-off add-on of 3 at 50 gives "Added this invoice only · 3 × $50.00".
            return calc.Length == 0 ? note : note + " · " + calc;
        }

        /// <summary>Plays so far this period against a committed number, and whether the
        /// client is running behind, so the rep can see it without counting up by hand.</summary>
        public static string DeliveryText(BillingClient c, IEnumerable<AdPlayRecord> records, DateTime today, out bool behind)
        {
            behind = false;
            // Without a positive target there is nothing to measure, so the text is empty and
            // behind stays false.
            if (c == null || c.TargetPlays <= 0) return "";
            DateTime from, to;
            PeriodContaining(c, today, out from, out to);
            int aired = PlaysFor(c, records, from, to).Count;
            // How far through the period "we are" is what makes the count meaningful.
            double period = (to.Date - from.Date).TotalDays + 1;
            // Days elapsed count today and are clamped to the period length. Example: a 30-play
            // target in a 30-day period on day 10 expects 10 plays.
            double elapsed = Math.Min(period, Math.Max(0, (today.Date - from.Date).TotalDays + 1));
            int expected = (int)Math.Floor(c.TargetPlays * elapsed / period);
            // Days left counts the days after today up to the period end, so on the last day it is
            // 0.
            int left = (int)(to.Date - today.Date).TotalDays;
            string where = aired + " of " + c.TargetPlays + " plays this period (" + from.ToString("MMM d", C) + " – " + to.ToString("MMM d", C) + ")";
            if (aired >= c.TargetPlays) return where + " · target reached";
            // Meeting the pro-rated expectation counts as on pace even if the full target is still
            // far off.
            if (aired >= expected) return where + " · on pace · " + left + " day" + (left == 1 ? "" : "s") + " left";
            behind = true;
            // Example: 8 aired against 10 expected, with a target of 30 and 20 days left, reads "2
            // behind pace · 22 still to air in 20 days".
            return where + " · " + (expected - aired) + " behind pace · " + (c.TargetPlays - aired) + " still to air in " + left + " day" + (left == 1 ? "" : "s");
        }

        /// <summary>This client's deal in one sentence, for the screen and the invoice.</summary>
        public static string PlanSentence(BillingClient c, BillingSettings s)
        {
            if (c == null) return "";
            string who = string.IsNullOrWhiteSpace(c.Name) ? "This client" : c.Name.Trim();
            string every = c.Period == BillingPeriodKind.Weekly ? "a week"
                : c.Period == BillingPeriodKind.EveryTwoWeeks ? "every 2 weeks"
                : c.Period == BillingPeriodKind.Quarterly ? "every 3 months" : "a month";
            string rate;
            switch (c.Plan)
            {
                case BillingPlan.PerPlay: rate = who + " pays " + Dollars(c.PerPlayRate) + " a play"; break;
                case BillingPlan.FlatWithPlays:
                    rate = who + " pays " + Dollars(c.FlatRate) + " " + every + ", including " + c.IncludedPlays
                        + " play" + (c.IncludedPlays == 1 ? "" : "s") + ", then " + Dollars(c.PerPlayRate) + " a play"; break;
                default: rate = who + " pays " + Dollars(c.FlatRate) + " " + every; break;
            }
            // The podcast rate is mentioned only for plans that bill by play; a flat rate is not
            // affected by it.
            if (c.HasPodcastRate && c.Plan != BillingPlan.FlatRate) rate += " (podcast ads " + Dollars(c.PodcastRate) + ")";
            var media = c.MediaItems ?? new List<BillingLineItem>();
            decimal mediaTotal = BillingMath.Money(media.Sum(x => x.Amount));
            // Add-ons are counted and their amounts summed; a zero sum reads "(included)".
            if (media.Count > 0) rate += ", plus " + media.Count + " add-on" + (media.Count == 1 ? "" : "s") + (mediaTotal > 0 ? " (" + Dollars(mediaTotal) + ")" : " (included)");
            // "In advance" appears only for the FlatRate plan with BillInAdvance set.
            string bills = "Billed " + PeriodText(c.Period).ToLowerInvariant() + (c.BillInAdvance && c.Plan == BillingPlan.FlatRate ? " in advance" : "");
            // Weekly and two-week periods name the anchor's weekday and date, and monthly and
            // quarterly periods give the day of the month, such as "on the 15th".
            string when = (c.Period == BillingPeriodKind.Weekly || c.Period == BillingPeriodKind.EveryTwoWeeks)
                ? bills + " from " + c.PeriodStart.ToString("dddd, MMM d", C)
                : bills + " on the " + Ordinal(c.PeriodStart.Day);
            int due = DueDaysFor(c, s);
            string terms = due == 0 ? "Due upon receipt" : "Due " + due + " day" + (due == 1 ? "" : "s") + " after the invoice";
            string aims = c.TargetPlays > 0 ? " Target: " + c.TargetPlays + " plays a period." : "";
            string discount = c.ContractDiscountKind != ProposalDiscountKind.None
                && !string.IsNullOrWhiteSpace(c.ContractDiscountLabel)
                ? " Discount: " + c.ContractDiscountLabel.Trim() + "."
                : "";
            // Only pending items not yet billed are counted.
            int pendingCount = (c.PendingItems ?? new List<BillingPendingItem>()).Count(p => !p.Billed);
            string pending = pendingCount > 0 ? " " + pendingCount + " item" + (pendingCount == 1 ? "" : "s") + " to bill once." : "";
            return rate + ". " + when + ". " + terms + "." + aims + discount + pending;
        }

        public static string Ordinal(int n)
        {
            // 11, 12 and 13 take "th" whatever their last digit, and so do 111 to 113; otherwise
            // the last digit decides: 21st, 22nd, 103rd.
            int h = n % 100;
            string suffix = (h >= 11 && h <= 13) ? "th"
                : (n % 10 == 1) ? "st" : (n % 10 == 2) ? "nd" : (n % 10 == 3) ? "rd" : "th";
            return n.ToString(C) + suffix;
        }

        /// <summary>What a client owes right now: every unpaid invoice, overdue or not.</summary>
        public static decimal Balance(BillingClient c, IEnumerable<BillingInvoice> invoices)
        {
            // Every unpaid invoice counts, whether or not it is due yet; paid, void and replaced
            // ones are left out. The client must not be null.
            return Money((invoices ?? Enumerable.Empty<BillingInvoice>())
                .Where(i => i.ClientId == c.Id && i.Status == BillingInvoiceStatus.Unpaid).Sum(i => i.Total));
        }

        public static bool HasOverdue(BillingClient c, IEnumerable<BillingInvoice> invoices, DateTime today)
        {
            return (invoices ?? Enumerable.Empty<BillingInvoice>()).Any(i => i.ClientId == c.Id && IsOverdue(i, today));
        }

        public static string BalanceText(BillingClient c, IEnumerable<BillingInvoice> invoices, DateTime today)
        {
            decimal due = Balance(c, invoices);
            // A zero or negative balance shows the paid-up text; otherwise "OVERDUE" or "owed"
            // follows the amount, depending on HasOverdue.
            if (due <= 0) return "Paid to date / $0 balance";
            return Dollars(due) + (HasOverdue(c, invoices, today) ? " OVERDUE" : " owed");
        }

        /// <summary>The invoice as plain text, for email and for anyone pasting it somewhere.</summary>
        public static string InvoiceText(BillingSettings s, BillingInvoice inv)
        {
            var sb = new StringBuilder();
            foreach (string l in HeaderLines(s)) sb.AppendLine(l);
            sb.AppendLine();
            // Sections follow the same order as InvoiceHtml: header, title, dates, due or
            // no-charge label, bill-to, plan, lines, totals, plays.
            sb.AppendLine(DocTitle(inv) + " " + inv.Number);
            sb.AppendLine("Date: " + inv.Created.ToString("MMMM d, yyyy", C));
            sb.AppendLine("Billing period: " + inv.PeriodFrom.ToString("MMMM d, yyyy", C) + " – " + inv.PeriodTo.ToString("MMMM d, yyyy", C));
            // No-charge statements show their label where the due date would be, and "PREPARED
            // FOR" in place of "BILL TO".
            if (inv.NoCharge) sb.AppendLine(NoChargeLabel(inv));
            else sb.AppendLine("Due: " + DueText(s, inv));
            sb.AppendLine();
            sb.AppendLine(inv.NoCharge ? "PREPARED FOR" : "BILL TO");
            foreach (string l in BillToLines(inv)) sb.AppendLine(l);
            sb.AppendLine();
            if (!string.IsNullOrWhiteSpace(inv.PlanText)) sb.AppendLine("Plan: " + inv.PlanText);
            sb.AppendLine();
            foreach (var l in inv.Lines)
            {
                string detail = LineDetailText(l);
                // No-charge lines get only the quantity and note from NoChargeDetail, with no
                // prices or amounts.
                if (inv.NoCharge)
                {
                    sb.AppendLine(l.Description + (NoChargeDetail(l).Length > 0 ? " (" + NoChargeDetail(l) + ")" : ""));
                    continue;
                }
                sb.AppendLine(l.Description + (detail.Length > 0 ? " (" + detail + ")" : "") + " ..... " + LineAmountText(l));
            }
            sb.AppendLine();
            // No-charge statements replace the subtotal, discount, total and payment lines with
            // the value line.
            if (inv.NoCharge)
            {
                sb.AppendLine(ValueLine(inv));
            }
            else
            {
                sb.AppendLine("Subtotal: " + Dollars(inv.Subtotal));
                // The discount line appears only when a discount was actually taken.
                if (inv.Discount > 0) sb.AppendLine(DiscountLabel(inv) + ": -" + Dollars(inv.Discount));
                sb.AppendLine("TOTAL DUE: " + Dollars(inv.Total));
                sb.AppendLine();
                if (inv.ShowPayableTo && !string.IsNullOrWhiteSpace(s.PayableTo))
                    sb.AppendLine("Make checks payable to: " + s.PayableTo.Trim());
                if (!string.IsNullOrWhiteSpace(s.PaymentTerms)) sb.AppendLine(s.PaymentTerms.Trim());
            }
            var shown = PlaysShownOn(inv);
            if (shown != InvoicePlaysShown.None)
            {
                sb.AppendLine();
                sb.AppendLine(PlaysCountLine(inv));
            }
            // Play times and events are paired by index; an events list shorter than the times
            // list just leaves the later times without an event.
            if (shown == InvoicePlaysShown.CountAndList && inv.PlayTimes.Count > 0)
                for (int i = 0; i < inv.PlayTimes.Count; i++)
                    sb.AppendLine(inv.PlayTimes[i].ToString("ddd MM/dd/yyyy h:mm tt", C)
                        + (i < inv.PlayEvents.Count && !string.IsNullOrWhiteSpace(inv.PlayEvents[i]) ? "  " + inv.PlayEvents[i] : ""));
            return sb.ToString();
        }

        /// <summary>What the invoice should show for plays. Invoices saved before this
        /// existed only carry the count-and-list checkbox.</summary>
        public static InvoicePlaysShown PlaysShownOn(BillingInvoice inv)
        {
            if (inv == null) return InvoicePlaysShown.None;
            // A stored choice other than None wins; None falls back to the older checkbox, which
            // can only mean the full list or nothing.
            if (inv.PlaysShown != InvoicePlaysShown.None) return inv.PlaysShown;
            return inv.IncludePlayList ? InvoicePlaysShown.CountAndList : InvoicePlaysShown.None;
        }

        public static InvoicePlaysShown PlaysShownFor(BillingClient c)
        {
            // A client's choice other than None is used as it is; None, or a null client, gives
            // the count only.
            return (c != null && c.InvoicePlays != InvoicePlaysShown.None) ? c.InvoicePlays : InvoicePlaysShown.Count;
        }

        /// <summary>How many plays an invoice is talking about.</summary>
        public static int PlaysCount(BillingInvoice inv)
        {
            // Takes the larger of the stored count and the number of listed times, so an invoice
            // with only one of them still reports a count.
            return inv == null ? 0 : Math.Max(inv.Plays, inv.PlayTimes == null ? 0 : inv.PlayTimes.Count);
        }

        /// <summary>"Spots aired this period: 116", with the promise beside it when
        /// the client committed to a number.</summary>
        public static string PlaysCountLine(BillingInvoice inv)
        {
            int n = PlaysCount(inv);
            // The promised number appears in brackets only when it is positive.
            return "Spots aired this period: " + n.ToString(C)
                + (inv != null && inv.PromisedPlays > 0 ? " (" + inv.PromisedPlays.ToString(C) + " promised)" : "");
        }

        /// <summary>Combo index for the three-way choice below.</summary>
        public static int PlaysShownIndex(InvoicePlaysShown s)
        {
            // 0 is None, 1 is Count and 2 is CountAndList, matching the order of PlaysShownChoices
            // below.
            return s == InvoicePlaysShown.CountAndList ? 2 : s == InvoicePlaysShown.None ? 0 : 1;
        }

        public static InvoicePlaysShown PlaysShownAt(int index)
        {
            // Any index other than 0 or 2, including -1 from an empty selection, maps to Count.
            return index == 2 ? InvoicePlaysShown.CountAndList : index == 0 ? InvoicePlaysShown.None : InvoicePlaysShown.Count;
        }

        public static readonly string[] PlaysShownChoices = new[] {
            "Don't show plays", "Show the number of plays", "Show the number and when they aired" };

        public static string DocTitle(BillingInvoice inv)
        {
            // No-charge invoices are titled as a statement, and everything else, including a null
            // invoice, as an invoice.
            return (inv != null && inv.NoCharge) ? "STATEMENT OF SERVICES" : "INVOICE";
        }

        public static string TypeText(BillingClientType t)
        {
            switch (t)
            {
                // Client and any value not listed show as "Client".
                case BillingClientType.Partner: return "Partner";
                case BillingClientType.Courtesy: return "Courtesy client";
                default: return "Client";
            }
        }

        public static string TypeTag(BillingClientType t)
        {
            // Same mapping as TypeText, in capital letters.
            return t == BillingClientType.Partner ? "PARTNER" : t == BillingClientType.Courtesy ? "COURTESY" : "CLIENT";
        }

        public static string NoChargeLabel(BillingInvoice inv)
        {
            // Any type other than Partner, including Client, gets the courtesy wording.
            return inv != null && inv.ClientType == BillingClientType.Partner
                ? "Partner airtime — no charge" : "Courtesy airtime — no charge";
        }

        public static string ValueLine(BillingInvoice inv)
        {
            if (inv == null) return "";
            // When the value is hidden or not positive, only "No payment due." is shown.
            if (!inv.ShowValue || inv.Value <= 0) return "No payment due.";
            return "Value of airtime and services this period: " + Dollars(inv.Value) + " — no payment due";
        }

        public static string NoChargeDetail(BillingLineItem l)
        {
            // Airplay lines get no detail; others show "x 3" only for a positive quantity other
            // than 1, after the line note.
            if (l == null || l.IsAirplay) return "";
            string qty = (l.Quantity != 1 && l.Quantity > 0) ? "x " + Quantity(l.Quantity) : "";
            string note = LineNote(l);
            if (note.Length == 0) return qty;
            return qty.Length == 0 ? note : note + " · " + qty;
        }

        /// <summary>Value given on no-charge statements of one client type since a date,
        /// leaving out void and replaced ones.</summary>
        public static decimal ValueGiven(IEnumerable<BillingInvoice> invoices, BillingClientType type, DateTime from)
        {
            // Sums Value, not Total, of no-charge statements created on or after the given moment.
            // Void and replaced statements are left out; unpaid and paid ones both count.
            return Money((invoices ?? Enumerable.Empty<BillingInvoice>())
                .Where(i => i != null && i.NoCharge && i.ClientType == type && i.Created >= from
                    && i.Status != BillingInvoiceStatus.Void && i.Status != BillingInvoiceStatus.Replaced)
                .Sum(i => i.Value));
        }

        public static void ApplyClientType(BillingInvoice inv, BillingClient c)
        {
            // Run this only after the totals are set: for partners and courtesy clients it moves
            // Total into Value and zeroes Total. A second call on the same invoice would copy the
            // zeroed Total into Value.
            if (inv == null || c == null) return;
            inv.ClientType = c.Type;
            inv.ShowPayableTo = c.ShowPayableTo;
            inv.ShowValue = c.ShowValue;
            // A regular client keeps its total and is marked as chargeable.
            if (c.Type == BillingClientType.Client) { inv.NoCharge = false; return; }
            inv.NoCharge = true;
            inv.Value = inv.Total;
            inv.Total = 0;
            // No-charge statements never show who to make checks out to, whatever the client
            // setting; the subtotal and discount are left as they were.
            inv.ShowPayableTo = false;
            inv.PlanText = (c.Type == BillingClientType.Partner ? "Partner airtime" : "Courtesy airtime") + " · " + PeriodText(c.Period);
        }

        public static string DueText(BillingSettings s, BillingInvoice inv)
        {
            // A due date on or before the invoice date prints as "Upon receipt"; otherwise the
            // full date is shown.
            if (inv.DueDate.Date <= inv.Created.Date) return "Upon receipt";
            return inv.DueDate.ToString("MMMM d, yyyy", C);
        }

        private static string H(string s)
        {
            // Every piece of text taken from the data goes through this HTML encoding before it
            // lands in the markup, with null becoming empty.
            return WebUtility.HtmlEncode(s ?? "");
        }

        public static string InvoiceHtml(BillingSettings s, BillingInvoice inv)
        {
            var sb = new StringBuilder();
            // Shared cell style, put in front of each cell's own alignment.
            string B = "padding:4px 8px;border-bottom:1px solid #ddd;";
            sb.Append("<div style=\"font-family:Arial,Helvetica,sans-serif;font-size:14px;color:#111;max-width:680px\">");
            var lines = HeaderLines(s);
            for (int i = 0; i < lines.Count; i++)
                sb.Append(i == 0 ? "<div style=\"font-size:18px;font-weight:bold\">" + H(lines[i]) + "</div>" : "<div>" + H(lines[i]) + "</div>");
            sb.Append("<h2 style=\"margin:16px 0 4px 0\">" + H(DocTitle(inv)) + " " + H(inv.Number) + "</h2>");
            sb.Append("<div>Date: " + H(inv.Created.ToString("MMMM d, yyyy", C)) + "</div>");
            sb.Append("<div>Billing period: " + H(inv.PeriodFrom.ToString("MMMM d, yyyy", C) + " – " + inv.PeriodTo.ToString("MMMM d, yyyy", C)) + "</div>");
            sb.Append(inv.NoCharge ? "<div>" + H(NoChargeLabel(inv)) + "</div>" : "<div>Due: " + H(DueText(s, inv)) + "</div>");
            sb.Append("<div style=\"margin-top:12px;font-weight:bold\">" + (inv.NoCharge ? "PREPARED FOR" : "BILL TO") + "</div>");
            foreach (string l in BillToLines(inv)) sb.Append("<div>" + H(l) + "</div>");
            if (!string.IsNullOrWhiteSpace(inv.PlanText)) sb.Append("<div style=\"margin-top:10px\">Plan: " + H(inv.PlanText) + "</div>");
            // No-charge statements get a two-column table with no amounts, then the value line;
            // other invoices get a three-column table followed by the totals.
            if (inv.NoCharge)
            {
                sb.Append("<table style=\"border-collapse:collapse;margin-top:12px;width:100%\">");
                sb.Append("<tr><th style=\"" + B + "text-align:left\">Item</th><th style=\"" + B + "text-align:left\">Detail</th></tr>");
                foreach (var l in inv.Lines)
                    sb.Append("<tr><td style=\"" + B + "\">" + H(l.Description) + "</td><td style=\"" + B + "\">" + H(NoChargeDetail(l)) + "</td></tr>");
                sb.Append("</table>");
                sb.Append("<div style=\"margin-top:12px;font-weight:bold\">" + H(ValueLine(inv)) + "</div>");
            }
            else
            {
                sb.Append("<table style=\"border-collapse:collapse;margin-top:12px;width:100%\">");
                sb.Append("<tr><th style=\"" + B + "text-align:left\">Item</th><th style=\"" + B + "text-align:left\">Detail</th><th style=\"" + B + "text-align:right\">Amount</th></tr>");
                foreach (var l in inv.Lines)
                    sb.Append("<tr><td style=\"" + B + "\">" + H(l.Description) + "</td><td style=\"" + B + "\">" + H(LineDetailText(l)) + "</td><td style=\"" + B + "text-align:right\">" + H(LineAmountText(l)) + "</td></tr>");
                sb.Append("<tr><td colspan=\"2\" style=\"" + B + "text-align:right\">Subtotal</td><td style=\"" + B + "text-align:right\">" + H(Dollars(inv.Subtotal)) + "</td></tr>");
                if (inv.Discount > 0) sb.Append("<tr><td colspan=\"2\" style=\"" + B + "text-align:right\">" + H(DiscountLabel(inv)) + "</td><td style=\"" + B + "text-align:right\">-" + H(Dollars(inv.Discount)) + "</td></tr>");
                sb.Append("<tr><td colspan=\"2\" style=\"padding:6px 8px;text-align:right;font-weight:bold\">TOTAL DUE</td><td style=\"padding:6px 8px;text-align:right;font-weight:bold\">" + H(Dollars(inv.Total)) + "</td></tr>");
                sb.Append("</table>");
                if (inv.ShowPayableTo && !string.IsNullOrWhiteSpace(s.PayableTo))
                    sb.Append("<div style=\"margin-top:12px\">Make checks payable to: <b>" + H(s.PayableTo.Trim()) + "</b></div>");
                if (!string.IsNullOrWhiteSpace(s.PaymentTerms)) sb.Append("<div>" + H(s.PaymentTerms.Trim()) + "</div>");
            }
            var shown = PlaysShownOn(inv);
            if (shown != InvoicePlaysShown.None)
                sb.Append("<div style=\"margin-top:14px;font-weight:bold\">" + H(PlaysCountLine(inv)) + "</div>");
            // Events are paired with times by index, and a missing event leaves its cell empty.
            if (shown == InvoicePlaysShown.CountAndList && inv.PlayTimes.Count > 0)
            {
                sb.Append("<table style=\"border-collapse:collapse\">");
                for (int i = 0; i < inv.PlayTimes.Count; i++)
                    sb.Append("<tr><td style=\"padding:1px 12px 1px 0\">" + H(inv.PlayTimes[i].ToString("ddd MM/dd/yyyy h:mm tt", C)) + "</td><td>"
                        + H(i < inv.PlayEvents.Count ? inv.PlayEvents[i] : "") + "</td></tr>");
                sb.Append("</table>");
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>Wraps an HTML fragment in the CF_HTML headers the clipboard
        /// expects, so pasting into Word or Outlook keeps the formatting.
        /// The byte offsets in the header are part of the format.</summary>
        public static string ClipboardHtml(string fragment)
        {
            const string start = "<html><body>\r\n<!--StartFragment-->";
            const string end = "<!--EndFragment-->\r\n</body></html>";
            // This header is built with zero offsets only to measure its byte length; each offset
            // is padded to ten digits, so the real numbers give a header of exactly the same
            // length.
            string header = string.Format(C,
                "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n",
                0, 0, 0, 0);
            var encoding = Encoding.UTF8;
            // Offsets are counted in UTF-8 bytes, not characters, so non-ASCII text in the
            // fragment moves the end markers by its byte count.
            int headerLen = encoding.GetByteCount(header);
            // The HTML starts right after the header. Example: an 8-byte fragment sets EndFragment
            // to StartFragment plus 8.
            int startHtml = headerLen;
            int startFrag = startHtml + encoding.GetByteCount(start);
            int endFrag = startFrag + encoding.GetByteCount(fragment ?? "");
            int endHtml = endFrag + encoding.GetByteCount(end);
            return string.Format(C,
                "Version:0.9\r\nStartHTML:{0:0000000000}\r\nEndHTML:{1:0000000000}\r\nStartFragment:{2:0000000000}\r\nEndFragment:{3:0000000000}\r\n",
                startHtml, endHtml, startFrag, endFrag) + start + fragment + end;
        }

        public static BillingData Load(string path)
        {
            BillingData d = null;
            // A missing file gives a new empty data set; errors from reading or deserializing are
            // not caught here.
            if (File.Exists(path))
                using (var f = File.OpenRead(path)) d = (BillingData)new XmlSerializer(typeof(BillingData)).Deserialize(f);
            d = d ?? new BillingData();
            // XmlSerializer leaves missing elements null, so every list is filled in here, and the
            // rest of the code can use them without null checks.
            if (d.Settings == null) d.Settings = new BillingSettings();
            if (d.Clients == null) d.Clients = new List<BillingClient>();
            if (d.Invoices == null) d.Invoices = new List<BillingInvoice>();
            if (d.Proposals == null) d.Proposals = new List<BillingProposal>();
            foreach (BillingProposal p in d.Proposals)
            {
                if (p.Options == null) p.Options = new List<ProposalOption>();
                if (p.History == null) p.History = new List<ProposalHistoryEntry>();
                foreach (ProposalOption option in p.Options)
                    if (option.AddOns == null) option.AddOns = new List<BillingLineItem>();
            }
            // Catalog seeding runs before the remote-event check so that a fresh catalog gets both
            // in the right order.
            AddDefaultCatalog(d.Settings);
            EnsureRemoteEvent(d.Settings);
            foreach (BillingClient c in d.Clients)
            {
                if (c.PendingItems == null) c.PendingItems = new List<BillingPendingItem>();
                if (c.MediaItems == null) c.MediaItems = new List<BillingLineItem>();
            }
            return d;
        }

        public static void Save(string path, BillingData d, string backupFolder, int keepBackups = 60)
        {
            // The path must include a folder part, which is created if it doesn't exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            // Writing the whole document to a temporary file first means the real file is swapped
            // only after serializing has finished.
            using (var f = File.Create(tmp)) new XmlSerializer(typeof(BillingData)).Serialize(f, d);
            // File.Replace needs an existing target, so the first save moves the temporary file
            // into place instead.
            if (File.Exists(path)) File.Replace(tmp, path, null); else File.Move(tmp, path);
            if (string.IsNullOrEmpty(backupFolder)) return;
            Directory.CreateDirectory(backupFolder);
            // Backups are named with a sortable local time stamp down to the second; two saves in
            // the same second overwrite the same backup.
            File.Copy(path, Path.Combine(backupFolder, "billing " + DateTime.Now.ToString("yyyy-MM-dd HHmmss", C) + ".xml"), true);
            // Sorting names from newest to oldest keeps the newest keepBackups copies; a delete
            // that fails is skipped, and the next save tries again.
            foreach (string old in Directory.GetFiles(backupFolder, "billing *.xml")
                .OrderByDescending(x => x, StringComparer.OrdinalIgnoreCase).Skip(keepBackups))
                try { File.Delete(old); } catch { }
        }

        /// <summary>
        /// A static field initializer, so it is set before any method of the class runs.
        /// </summary>
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;
    }
}
