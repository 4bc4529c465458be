/*
 * Exercises the billing book through xUnit facts and theories. Covered areas are the XML file with
 * its backups, invoice numbers, billing periods, plays matched to clients, airplay lines and
 * totals, invoice text and HTML, plan sentences, delivery pace, status and balance, transfers
 * between computers, the ad report and client choices. The static helpers at the top build dates
 * and play records and flatten results to one string, so most checks compare a single joined
 * value. Tests that touch disk write under a folder from TestHome.Temp and load back what they
 * saved. The report test swaps the current culture and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace NorreZo.Tests
{
    /// <summary>
    /// The class has no fields, so each test builds its own clients, plays and invoices and none
    /// depends on another's run.
    /// </summary>
    public class BillingJobTests
    {
        /// <summary>
        /// Parsing with the invariant culture reads "2024-02-29 23:59:59" the same on every
        /// machine. A date with no time part comes back at midnight.
        /// </summary>
        static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Builds a play that defaults to event "Spot", not a hand entry, with an empty source. The
        /// client text is passed exactly as written, so tests can probe case, spacing and
        /// punctuation in matching.
        /// </summary>
        static AdPlayRecord P(string when, string client, string ev = "Spot", bool manual = false, string source = "") =>
            new AdPlayRecord { PlayedAt = D(when), Client = client, Event = ev, Manual = manual, Source = source };
        /// <summary>
        /// Formats subtotal, discount and total with two decimals in the invariant culture, joined
        /// by '|'; 87.5, 0 and 87.5 give "87.50|0.00|87.50".
        /// </summary>
        static string M(decimal a, decimal b, decimal c) => string.Join("|", new[] { a, b, c }.Select(x => x.ToString("0.00", CultureInfo.InvariantCulture)));
        /// <summary>
        /// Flattens line items to description|quantity|unit price, joined by ';'. The invariant
        /// decimal format prints a price of 100 as "100" and 4.5 as "4.5".
        /// </summary>
        static string Lines(IEnumerable<BillingLineItem> ls) => string.Join(";", ls.Select(l => l.Description + "|" + l.Quantity.ToString(CultureInfo.InvariantCulture) + "|" + l.UnitPrice.ToString(CultureInfo.InvariantCulture)));

        // Last month's invoice from the book: load, number, period, plays, lines, totals, text, save with backup, load back.
        [Fact]
        public void BillingBookMakesSavesAndReloadsAnInvoice()
        {
            // The book path sits inside a "data" subfolder, and backups go to a sibling folder;
            // the test itself creates neither folder.
            string dir = TestHome.Temp(), path = Path.Combine(dir, "data", "billing.xml"), bak = Path.Combine(dir, "backups");
            // Loading before anything has been saved yields a book whose catalog holds the four
            // default add-ons in this order.
            var d = BillingMath.Load(path);
            Assert.Equal(new[] { "Website homepage ad", "Social media post", "Remote event", "Other" }, d.Settings.Catalog.Select(x => x.Name));
            // The lower-case prefix comes out upper-case in the invoice number, and the padded
            // payable-to name appears trimmed in the text.
            d.Settings.Prefix = "wxyz"; d.Settings.StationName = "Radio One"; d.Settings.CallLetters = "WRO1"; d.Settings.PayableTo = " Radio One LLC ";
            // Under this plan the flat 200 covers two plays and each further play costs 5. The
            // anchor on the 1st makes each monthly period run from the 1st to the month's last
            // day, and the alternate names are split on ';'.
            var c = new BillingClient { Name = "Joe's Diner", AlternateNames = "Joes; JD Cafe", Plan = BillingPlan.FlatWithPlays, FlatRate = 200, PerPlayRate = 5, IncludedPlays = 2, PeriodStart = D("2024-01-01") };
            d.Clients.Add(c);
            // The plays probe the edges. Jan 31 23:59 and Mar 1 00:00 fall outside February, while
            // Feb 29 23:59:59 is inside, so the last day counts in full. "Other" answers to no
            // one, and the mixed-case and apostrophe forms still match the client.
            var plays = new[] { P("2024-01-31 23:59", "JOES"), P("2024-02-20 09:00", "joes"), P("2024-02-01 00:00", "jd cafe"), P("2024-02-10 09:00", "Joe's Diner"),
                P("2024-02-29 23:59:59", "JOE'S DINER"), P("2024-03-01 00:00", "Joes"), P("2024-02-05 10:00", "Other") };
            DateTime from, to;
            // On March 5 the period in progress is March, so the last finished one is the
            // leap-year February, 1st to 29th; `to` is the last whole day, not the next midnight.
            BillingMath.LastFinishedPeriod(c, D("2024-03-05 15:00"), out from, out to);
            Assert.Equal(D("2024-02-01"), from); Assert.Equal(D("2024-02-29"), to);
            // Four plays match, on the 1st, 10th, 20th and 29th, and they come back in time order
            // even though Feb 20 was listed before Feb 1.
            var mine = BillingMath.PlaysFor(c, plays, from, to);
            Assert.Equal(new[] { 1, 10, 20, 29 }, mine.Select(p => p.PlayedAt.Day));
            // No invoices exist yet, so the number is prefix, year and sequence 0001. AirplayLines
            // gives a flat line plus an extra-plays line: 4 aired minus 2 included leaves 2 at
            // 5.00.
            var inv = new BillingInvoice { Number = BillingMath.NextNumber(d.Settings, 2024, d.Invoices.Select(i => i.Number)), ClientId = c.Id, ClientName = c.Name,
                Created = D("2024-03-05"), PeriodFrom = from, PeriodTo = to, DueDate = D("2024-04-04"), Plays = mine.Count, PlanText = BillingMath.PlanDescription(c),
                PlaysShown = BillingMath.PlaysShownFor(c), DiscountKind = BillingDiscountKind.Percent, DiscountValue = 10, Lines = BillingMath.AirplayLines(c, mine) };
            // Worked totals: subtotal 200 + 2 × 5 = 210, the 10% discount is 21.00, and the total
            // is 189.00. They are written straight into the invoice fields through the out
            // parameters.
            BillingMath.Totals(inv.Lines, inv.DiscountKind, inv.DiscountValue, out inv.Subtotal, out inv.Discount, out inv.Total);
            // Dates appear in long English form with an en dash between the period dates. The CRLF
            // replacement makes the comparison hold whichever line ending the text uses.
            Assert.Equal("Radio One (WRO1)\n\nINVOICE WXYZ2024-0001\nDate: March 5, 2024\nBilling period: February 1, 2024 – February 29, 2024\nDue: April 4, 2024\n\n"
                + "BILL TO\nJoe's Diner\n\nPlan: Flat rate $200.00 (monthly) including 2 plays, then $5.00 a play\n\n"
                + "Airtime, flat rate (monthly, includes 2 plays; 4 aired) ..... $200.00\nExtra plays beyond 2 (2 × $5.00) ..... $10.00\n\n"
                + "Subtotal: $210.00\nCourtesy discount (10%): -$21.00\nTOTAL DUE: $189.00\n\nMake checks payable to: Radio One LLC\nPlease remit within 30 days\n\n"
                + "Spots aired this period: 4\n", BillingMath.InvoiceText(d.Settings, inv).Replace("\r\n", "\n"));
            d.Invoices.Add(inv);
            // Saving with a backup folder leaves one backup whose content equals the saved file;
            // the check below finds it by the "billing *.xml" pattern.
            BillingMath.Save(path, d, bak);
            // The reload must keep the client id, the plan enum, the invoice total and both line
            // items.
            var back = BillingMath.Load(path);
            Assert.Equal(4, back.Settings.Catalog.Count);
            Assert.Equal(c.Id, back.Clients.Single().Id);
            Assert.Equal(BillingPlan.FlatWithPlays, back.Clients[0].Plan);
            Assert.Equal(189m, back.Invoices.Single().Total);
            Assert.Equal(2, back.Invoices[0].Lines.Count);
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(Directory.GetFiles(bak, "billing *.xml").Single()));
            // After the reload, 0001 is taken, so the next free number is 0002.
            Assert.Equal("WXYZ2024-0002", BillingMath.NextNumber(back.Settings, 2024, back.Invoices.Select(i => i.Number)));
            // On March 10 the due date of April 4 has not passed, so the invoice reads "Unpaid"
            // and the balance text carries "owed" rather than OVERDUE.
            Assert.Equal("Unpaid", BillingMath.StatusText(back.Invoices[0], D("2024-03-10")));
            Assert.Equal("$189.00 owed", BillingMath.BalanceText(back.Clients[0], back.Invoices, D("2024-03-10")));
        }

        // A save without a backup folder leaves only the file; a second save replaces it;
        // backups past keepBackups go, oldest first, and other files in the folder stay.
        [Fact]
        public void SaveReplacesTheFileAndPrunesOldestBackups()
        {
            // The backup folder starts with three old billing backups, written out of name order,
            // plus an unrelated notes.xml.
            string dir = TestHome.Temp(), path = Path.Combine(dir, "billing.xml"), bak = Path.Combine(dir, "bak");
            Directory.CreateDirectory(bak);
            foreach (var n in new[] { "billing 2001-01-01 000000.xml", "billing 2001-01-03 000000.xml", "billing 2001-01-02 000000.xml", "notes.xml" })
                File.WriteAllText(Path.Combine(bak, n), "x");
            var d = BillingMath.Load(path);
            // With a null backup folder, only billing.xml appears in the top folder.
            // Directory.GetFiles lists files only, so the bak subfolder does not count.
            BillingMath.Save(path, d, null);
            Assert.Equal(new[] { "billing.xml" }, Directory.GetFiles(dir).Select(Path.GetFileName));
            d.Clients.Add(new BillingClient { Name = "A" });
            // With keepBackups 2, the new backup joins three old ones, making four. Pruning
            // removes the two oldest stamps (2001-01-01 and 2001-01-02) and keeps 2001-01-03 and
            // the new one, and notes.xml is untouched because it does not fit the pattern.
            BillingMath.Save(path, d, bak, 2);
            Assert.Equal("A", BillingMath.Load(path).Clients.Single().Name);
            // Ordinal order puts the 2001 backup before the one stamped with the current year and
            // places notes.xml last, giving three names.
            var left = Directory.GetFiles(bak).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToList();
            Assert.Equal(3, left.Count);
            Assert.Equal("billing 2001-01-03 000000.xml", left[0]);
            Assert.StartsWith("billing " + DateTime.Now.Year, left[1]);
            Assert.Equal("notes.xml", left[2]);
        }

        // An older file's catalog is kept, its "Remote event" turned per-event; a catalog
        // without one gets it ahead of "Other"; one with any per-event "remote" item is left alone.
        [Theory]
        [InlineData("<BillingCatalogItem><Name> remote EVENT </Name></BillingCatalogItem>", " remote EVENT |PerEvent|False")]
        [InlineData("<BillingCatalogItem><Name>Ads</Name></BillingCatalogItem><BillingCatalogItem><Name>other</Name></BillingCatalogItem>",
            "Ads|PerPeriod|True;Remote event|PerEvent|False;other|PerPeriod|True")]
        [InlineData("<BillingCatalogItem><Name>Big REMOTE</Name><Charge>PerEvent</Charge></BillingCatalogItem><BillingCatalogItem><Name>Remote event</Name></BillingCatalogItem>",
            "Big REMOTE|PerEvent|True;Remote event|PerPeriod|True")]
        public void LoadFillsTheRemoteEventIntoAnOlderCatalog(string items, string expected)
        {
            // Each case writes a minimal older-format book: catalog items with only a name (and at
            // most a charge), one client, no invoices. In the first case, " remote EVENT " is
            // recognised despite its case and padding and kept as written, but made per-event and
            // non-repeating. In the second case, "Remote event" is inserted just before "other",
            // matched ignoring case. In the third case, "Big REMOTE" already is a per-event remote
            // item, so nothing changes.
            string path = Path.Combine(TestHome.Temp(), "billing.xml");
            File.WriteAllText(path, "<BillingData><Settings><Catalog>" + items + "</Catalog></Settings><Clients><BillingClient><Name>A</Name><Plan>PerPlay</Plan></BillingClient></Clients></BillingData>");
            var d = BillingMath.Load(path);
            // Items written without Charge or Repeats read back as PerPeriod and True, as the
            // expected strings show.
            Assert.Equal(expected, string.Join(";", d.Settings.Catalog.Select(x => x.Name + "|" + x.Charge + "|" + x.Repeats)));
            Assert.Equal(BillingPlan.PerPlay, d.Clients.Single().Plan);
            // The client's pending and media lists, absent from the file, come back as empty lists
            // rather than null, and the invoice list is empty.
            Assert.NotNull(d.Clients[0].PendingItems); Assert.NotNull(d.Clients[0].MediaItems); Assert.Empty(d.Invoices);
        }

        // The lowest free number is given, matching taken numbers trimmed and in any case; past 9999 unpadded.
        [Fact]
        public void NextNumberReusesGapsAndGrowsPastFourDigits()
        {
            // The prefix " abc " appears trimmed and upper-cased as "ABC" in every expected
            // number.
            var s = new BillingSettings { Prefix = " abc " };
            // " abc2024-0001 " counts as taken once trimmed and compared ignoring case. Blank and
            // null entries are skipped, and 2023's 0002 belongs to another year, so the lowest
            // free number for 2024 is 0002.
            Assert.Equal("ABC2024-0002", BillingMath.NextNumber(s, 2024, new[] { " abc2024-0001 ", "", null, "ABC2024-0003", "ABC2023-0002" }));
            // A null list of taken numbers starts the year at 0001.
            Assert.Equal("ABC2025-0001", BillingMath.NextNumber(s, 2025, null));
            // With 0001 to 9999 all taken, the next number is 10000, printed in full rather than
            // cut to four digits.
            Assert.Equal("ABC2024-10000", BillingMath.NextNumber(s, 2024, Enumerable.Range(1, 9999).Select(n => "ABC2024-" + n.ToString("0000"))));
        }

        // The period holding a day, for each kind, before and after the anchor, with short months clamped.
        [Theory]
        [InlineData(BillingPeriodKind.Weekly, "2024-01-01", "2024-01-10 23:00", "2024-01-08", "2024-01-14")]
        [InlineData(BillingPeriodKind.Weekly, "2024-01-01", "2023-12-30", "2023-12-25", "2023-12-31")]
        [InlineData(BillingPeriodKind.EveryTwoWeeks, "2024-01-01", "2024-01-15", "2024-01-15", "2024-01-28")]
        [InlineData(BillingPeriodKind.EveryTwoWeeks, "2024-01-01", "2023-12-31", "2023-12-18", "2023-12-31")]
        [InlineData(BillingPeriodKind.Monthly, "2024-01-31", "2024-03-15", "2024-02-29", "2024-03-30")]
        [InlineData(BillingPeriodKind.Monthly, "2024-01-31", "2024-03-31", "2024-03-31", "2024-04-29")]
        [InlineData(BillingPeriodKind.Monthly, "2024-01-15", "2023-12-20", "2023-12-15", "2024-01-14")]
        [InlineData(BillingPeriodKind.Quarterly, "2024-01-15", "2024-05-20", "2024-04-15", "2024-07-14")]
        [InlineData(BillingPeriodKind.Quarterly, "2024-01-15", "2024-04-10", "2024-01-15", "2024-04-14")]
        [InlineData(BillingPeriodKind.Quarterly, "2024-01-15", "2023-12-01", "2023-10-15", "2024-01-14")]
        public void PeriodContainingEachKind(BillingPeriodKind kind, string anchor, string day, string from, string to)
        {
            // Weekly with anchor Monday Jan 1: Jan 10 23:00 lies in Jan 8–14, and Dec 30, before
            // the anchor, in Dec 25–31. Monthly with anchor Jan 31: the February start clamps to
            // Feb 29 and runs to Mar 30, the day before the next start; a new period starts Mar 31
            // and ends Apr 29. Quarterly with anchor Jan 15: May 20 lies in Apr 15–Jul 14, and Dec
            // 1 in Oct 15–Jan 14.
            DateTime f, t;
            BillingMath.PeriodContaining(new BillingClient { Period = kind, PeriodStart = D(anchor) }, D(day), out f, out t);
            Assert.Equal(D(from), f); Assert.Equal(D(to), t);
            // A null client falls back to the calendar month holding the day, from the 1st to the
            // day before the next month's 1st.
            BillingMath.PeriodContaining(null, D(day), out f, out t);
            Assert.Equal(1, f.Day); Assert.Equal(f.AddMonths(1).AddDays(-1), t);
        }

        // A blank client matches no blank-named play, and no records give no plays.
        [Fact]
        public void PlaysForBlankClientMatchesNothing()
        {
            // A blank name with only separators in its alternates leaves nothing to match. Empty
            // and punctuation-only plays stay unmatched, and the null record is skipped without an
            // exception.
            var blank = new BillingClient { Name = " ", AlternateNames = ";;" };
            Assert.Empty(BillingMath.PlaysFor(blank, new[] { P("2024-01-02", ""), P("2024-01-02", "!!"), null }, D("2024-01-01"), D("2024-01-31")));
            // A null play list yields an empty result rather than an exception.
            Assert.Empty(BillingMath.PlaysFor(new BillingClient { Name = "A" }, null, D("2024-01-01"), D("2024-01-31")));
        }

        // Airplay lines for each plan, with and without a podcast rate. Plays in time
        // order: r = ordinary, p = podcast hand entry, q = podcast source but not a hand entry.
        [Theory]
        [InlineData(BillingPlan.FlatRate, false, 0, "r", "Airtime, flat rate (monthly; 1 play aired)|1|100")]
        [InlineData(BillingPlan.FlatRate, true, 0, "rp", "Airtime, flat rate (monthly; 2 plays aired)|1|100")]
        [InlineData(BillingPlan.PerPlay, false, 0, "rrp", "Airplay: 3 plays|3|5")]
        [InlineData(BillingPlan.PerPlay, true, 0, "rqp", "Airplay: 2 plays|2|5;Podcast ads: 1|1|2")]
        [InlineData(BillingPlan.PerPlay, true, 0, "p", "Podcast ads: 1|1|2")]
        [InlineData(BillingPlan.FlatWithPlays, false, 2, "r", "Airtime, flat rate (monthly, includes 2 plays; 1 aired)|1|100")]
        [InlineData(BillingPlan.FlatWithPlays, false, 2, "rpqr", "Airtime, flat rate (monthly, includes 2 plays; 4 aired)|1|100;Extra plays beyond 2|2|5")]
        [InlineData(BillingPlan.FlatWithPlays, true, 2, "prrpp", "Airtime, flat rate (monthly, includes 2 plays; 5 aired)|1|100;Extra plays beyond 2|1|5;Extra podcast ads beyond 2|2|2")]
        [InlineData(BillingPlan.FlatWithPlays, true, 3, "rpr", "Airtime, flat rate (monthly, includes 3 plays; 3 aired)|1|100")]
        public void AirplayLinesForEachPlan(BillingPlan plan, bool podRate, int included, string kinds, string expected)
        {
            // Flat 100, per play 5 and podcast 2 are shared by every case. A play counts as
            // podcast only when it is both a hand entry and has the padded podcast source ('p');
            // 'q' bills as ordinary. Included plays are used up in time order: in "prrpp" with 2
            // included, the first p and r are covered, leaving one ordinary and two podcast
            // extras. Without a podcast rate, podcast plays bill as ordinary plays, so "rpqr"
            // gives 2 extras at 5.
            var c = new BillingClient { Plan = plan, FlatRate = 100, PerPlayRate = 5, HasPodcastRate = podRate, PodcastRate = 2, IncludedPlays = included };
            // Each letter becomes a play one hour after the previous one. The list is then
            // reversed, so AirplayLines must put plays in time order itself for the included-play
            // cases to come out as expected.
            var plays = kinds.Select((k, i) => new AdPlayRecord { PlayedAt = D("2024-01-01").AddHours(i), Manual = k == 'p', Source = k == 'r' ? "" : " podcast " }).Reverse().ToList();
            Assert.Equal(expected, Lines(BillingMath.AirplayLines(c, plays)));
        }

        // Totals with each discount kind; negative amounts and percents give nothing, big ones stop at the subtotal.
        [Theory]
        [InlineData(BillingDiscountKind.None, 50, "87.50|0.00|87.50")]
        [InlineData(BillingDiscountKind.Amount, 10, "87.50|10.00|77.50")]
        [InlineData(BillingDiscountKind.Amount, -5, "87.50|0.00|87.50")]
        [InlineData(BillingDiscountKind.Amount, 100, "87.50|87.50|0.00")]
        [InlineData(BillingDiscountKind.Percent, 33.333, "87.50|29.17|58.33")]
        [InlineData(BillingDiscountKind.Percent, 150, "87.50|87.50|0.00")]
        [InlineData(BillingDiscountKind.Percent, -10, "87.50|0.00|87.50")]
        public void TotalsWithEachDiscountKind(BillingDiscountKind kind, double value, string expected)
        {
            // Subtotal worked: 3 × 12.5 = 37.5; the flat-price line adds 50 once despite quantity
            // 5; the priceless lines add nothing; the included line's 99 is not charged; total
            // 87.5. A 33.333% discount gives 29.17 and leaves 58.33. A discount above 100% or
            // above the subtotal stops at 87.50, and a negative one gives 0.00.
            var lines = new[] { new BillingLineItem { Quantity = 3, UnitPrice = 12.5m }, new BillingLineItem { Quantity = 5, UnitPrice = 50, FlatPrice = true },
                new BillingLineItem { Quantity = 2 }, new BillingLineItem { Included = true, UnitPrice = 99 }, new BillingLineItem { IsAirplay = true, Quantity = 4 } };
            decimal s, d, t;
            // The value arrives as a double and is cast to decimal, because C# attribute arguments
            // cannot be decimal constants.
            BillingMath.Totals(lines, kind, (decimal)value, out s, out d, out t);
            Assert.Equal(expected, M(s, d, t));
        }

        /// <summary>
        /// The station name carries '&amp;' to test encoding. The address has CRLF, a blank line
        /// and a padded "Town", which the HTML shows as two trimmed lines; phone and trimmed email
        /// are joined by " · ".
        /// </summary>
        static BillingSettings Station() => new BillingSettings { StationName = "Radio & Co", PayableTo = "Radio LLC", Address = "1 Main St\r\n\r\n Town ", Phone = "555", Email = " a@b.c " };

        // An invoice as HTML: everything encoded, due on receipt, add-on detail, proposal discount, the play list.
        [Fact]
        public void InvoiceHtmlForAnInvoice()
        {
            // The due date equals the creation day, which gives "Due: Upon receipt". The padded
            // contact appears trimmed after "Attn:", PromisedPlays adds "(4 promised)", and
            // CountAndList adds a table of play times and events.
            var inv = new BillingInvoice { Number = "X2024-0001", ClientName = "Joe's & Sons", ClientContact = " Joe ", Created = D("2024-03-05 10:00"), DueDate = D("2024-03-05"),
                PeriodFrom = D("2024-02-01"), PeriodTo = D("2024-02-29"), Subtotal = 20, Discount = 5, Total = 15, DiscountKind = BillingDiscountKind.Amount,
                DiscountReason = "Proposal P-7 discount", PlaysShown = InvoicePlaysShown.CountAndList, PromisedPlays = 4,
                PlayTimes = { D("2024-02-03 14:05") }, PlayEvents = { "Spot <A>" },
                Lines = { new BillingLineItem { Description = "Airplay: 2 plays", IsAirplay = true, Quantity = 2, UnitPrice = 5 },
                    new BillingLineItem { Description = "Banner <top>", Quantity = 3, UnitPrice = 10, FlatPrice = true, Repeats = false } } };
            // h is the raw HTML and t its decoded form: encoded entities are checked in h,
            // readable text in t.
            string h = BillingMath.InvoiceHtml(Station(), inv), t = WebUtility.HtmlDecode(h);
            // The apostrophe must appear as &#39; and angle brackets as &lt; and &gt;, which is
            // how WebUtility.HtmlEncode writes them.
            foreach (var part in new[] { ">Radio &amp; Co</div>", ">Joe&#39;s &amp; Sons</div>", ">Banner &lt;top&gt;<", "</td><td>Spot &lt;A&gt;</td>" }) Assert.Contains(part, h);
            // The airplay line shows "2 × $5.00". The flat-priced, non-repeating add-on reads
            // "Added this invoice only · 3 for $10.00", the discount row uses the invoice's own
            // reason, and the play time is formatted "Sat 02/03/2024 2:05 PM".
            foreach (var part in new[] { ">Radio & Co</div><div>1 Main St</div><div>Town</div><div>555 · a@b.c</div>", ">INVOICE X2024-0001</h2>", "Due: Upon receipt",
                ">BILL TO</div><div>Joe's & Sons</div><div>Attn: Joe</div>", ">2 × $5.00<", ">Added this invoice only · 3 for $10.00<",
                ">Proposal P-7 discount<", ">-$5.00<", ">$15.00<", "payable to: <b>Radio LLC</b>", "Spots aired this period: 1 (4 promised)", "Sat 02/03/2024 2:05 PM</td><td>Spot <A></td>" })
                Assert.Contains(part, t);
            // The raw "<top>" must never reach the HTML unencoded.
            Assert.DoesNotContain("<top>", h);
        }

        // A partner statement as text and HTML: no charge, value shown (or not), no payable-to line.
        [Fact]
        public void PartnerStatementTextAndHtml()
        {
            var c = new BillingClient { Name = "Arts Council", Type = BillingClientType.Partner, Period = BillingPeriodKind.Weekly };
            var inv = new BillingInvoice { Number = "X2024-0002", ClientName = c.Name, Created = D("2024-03-05"), DueDate = D("2024-04-04"), Total = 250, PlanText = "Flat rate",
                Lines = { new BillingLineItem { Description = "Airtime", IsAirplay = true, UnitPrice = 200 }, new BillingLineItem { Description = "Social post", Quantity = 2, UnitPrice = 25 } } };
            // For a partner, ApplyClientType marks the invoice as no charge, moves the previous
            // total of 250 into Value, sets Total to 0 and hides the payable-to line.
            BillingMath.ApplyClientType(inv, c);
            Assert.True(inv.NoCharge); Assert.Equal(250m, inv.Value); Assert.Equal(0m, inv.Total); Assert.False(inv.ShowPayableTo);
            // The partner text uses the statement heading, "PREPARED FOR" and a plan line built
            // from the client type and period in place of the stored plan text; lines are listed
            // without prices, and a quantity shows as "x 2".
            string t = BillingMath.InvoiceText(Station(), inv).Replace("\r\n", "\n");
            foreach (var part in new[] { "\nSTATEMENT OF SERVICES X2024-0002\n", "\nPartner airtime — no charge\n", "\nPREPARED FOR\nArts Council\n", "\nPlan: Partner airtime · Weekly\n",
                "\nAirtime\nSocial post (Added for this client · x 2)\n", "\nValue of airtime and services this period: $250.00 — no payment due\n" })
                Assert.Contains(part, t);
            // None of the payment wording (total, due date, payable-to, remit) may appear in a
            // partner statement.
            foreach (var part in new[] { "TOTAL", "Due:", "payable", "remit" }) Assert.DoesNotContain(part, t);
            // A no-charge invoice reads "No charge" even long after its due date, never OVERDUE.
            Assert.Equal("No charge", BillingMath.StatusText(inv, D("2025-01-01")));
            inv.ShowValue = false;
            // With ShowValue off, the HTML drops the $250 value and says only "No payment due."
            string h = BillingMath.InvoiceHtml(Station(), inv);
            Assert.Contains(">PREPARED FOR</div>", h); Assert.Contains(">No payment due.</div>", h); Assert.Contains(">Added for this client · x 2<", WebUtility.HtmlDecode(h));
            Assert.DoesNotContain("$250", h); Assert.DoesNotContain("TOTAL", h);
        }

        // The plan sentence for each plan and period, with terms, target, add-ons, discount and pending items.
        [Fact]
        public void PlanSentenceForEachPlan()
        {
            // The settings' DueDays of 0 applies where the client sets none: the first client
            // reads "Due upon receipt", while the fourth client's 14 wins. With default settings,
            // the third sentence reads 30 days.
            var s = new BillingSettings { DueDays = 0 };
            // A blank name becomes "This client", and the default flat monthly plan bills "in
            // advance on the 21st". The podcast rate is left out for a flat plan.
            Assert.Equal("This client pays $100.00 a month. Billed monthly in advance on the 21st. Due upon receipt.", BillingMath.PlanSentence(
                new BillingClient { Name = " ", FlatRate = 100, BillInAdvance = true, PeriodStart = D("2024-01-21"), HasPodcastRate = true, PodcastRate = 2 }, s));
            // The per-play sentence adds the podcast rate in brackets and names the anchor weekday
            // and date for a weekly period. It reads "1 day", singular, and ends with the target
            // sentence.
            Assert.Equal("Acme pays $5.00 a play (podcast ads $2.00). Billed weekly from Monday, Jan 1. Due 1 day after the invoice. Target: 20 plays a period.", BillingMath.PlanSentence(
                new BillingClient { Name = "Acme", Plan = BillingPlan.PerPlay, Period = BillingPeriodKind.Weekly, PerPlayRate = 5, HasPodcastRate = true, PodcastRate = 2,
                    PeriodStart = D("2024-01-01"), DueDays = 1, TargetPlays = 20, BillInAdvance = true }, s));
            // The flat rate takes a thousands separator. The two add-ons sum to 25.00 although one
            // has no price, and the percent discount label appears trimmed. Only the pending item
            // without a billed invoice counts, giving "1 item to bill once".
            Assert.Equal("Beta pays $1,200.00 every 3 months, including 1 play, then $4.50 a play, plus 2 add-ons ($25.00). Billed every 3 months on the 12th. "
                + "Due 30 days after the invoice. Discount: 10% loyalty. 1 item to bill once.", BillingMath.PlanSentence(
                new BillingClient { Name = "Beta", Plan = BillingPlan.FlatWithPlays, Period = BillingPeriodKind.Quarterly, FlatRate = 1200, IncludedPlays = 1, PerPlayRate = 4.5m,
                    PeriodStart = D("2024-01-12"), MediaItems = { new BillingLineItem { UnitPrice = 25 }, new BillingLineItem() }, ContractDiscountKind = ProposalDiscountKind.Percent,
                    ContractDiscountLabel = " 10% loyalty ", PendingItems = { new BillingPendingItem(), new BillingPendingItem { BilledInvoice = "X1" } } }, new BillingSettings()));
            // A zero-priced add-on reads "(included)", and an amount discount with no label adds
            // no discount sentence.
            Assert.Equal("Cee pays $50.00 every 2 weeks, plus 1 add-on (included). Billed every 2 weeks from Friday, Jan 5. Due 14 days after the invoice.", BillingMath.PlanSentence(
                new BillingClient { Name = "Cee", FlatRate = 50, Period = BillingPeriodKind.EveryTwoWeeks, PeriodStart = D("2024-01-05"), DueDays = 14, MediaItems = { new BillingLineItem() },
                    ContractDiscountKind = ProposalDiscountKind.Amount }, s));
        }

        // Delivery against a target: behind, on pace, target reached, no target.
        [Theory]
        [InlineData(10, 18, 60, " · 2 behind pace · 42 still to air in 20 days", true)]
        [InlineData(10, 16, 50, " · on pace · 20 days left", false)]
        [InlineData(29, 57, 60, " · 1 behind pace · 3 still to air in 1 day", true)]
        [InlineData(30, 59, 60, " · 1 behind pace · 1 still to air in 0 days", true)]
        [InlineData(30, 60, 60, " · target reached", false)]
        [InlineData(30, 5, 0, null, false)]
        public void DeliveryTextAgainstTarget(int day, int aired, int target, string tail, bool behind)
        {
            // Under the default monthly period anchored Apr 1, the period runs Apr 1 to Apr 30,
            // thirty days.
            var c = new BillingClient { Name = "Acme", TargetPlays = target, PeriodStart = D("2024-04-01") };
            // The aired plays fall on Apr 1, a minute apart, under the upper-case name. A play on
            // Mar 31 lies outside the period and the Apr 2 play belongs to another client, so
            // neither is counted.
            var plays = Enumerable.Range(0, aired).Select(i => new AdPlayRecord { PlayedAt = D("2024-04-01 08:00").AddMinutes(i), Client = "ACME" })
                .Concat(new[] { P("2024-03-31 23:00", "Acme"), P("2024-04-02", "Beta") });
            bool b;
            // Now is noon on the given day. The expected figures agree with a pace of target × day
            // ÷ 30, rounded down: day 10 of a 60 target gives 20, so 18 aired is 2 behind with 42
            // left in 20 days. 50 × 10 ÷ 30 = 16.67 gives 16, so 16 aired is on pace. A target of
            // 0 gives empty text and not behind.
            string text = BillingMath.DeliveryText(c, plays, D("2024-04-01").AddDays(day - 1).AddHours(12), out b);
            Assert.Equal(tail == null ? "" : aired + " of " + target + " plays this period (Apr 1 – Apr 30)" + tail, text);
            Assert.Equal(behind, b);
        }

        // Status text, balance and overdue across paid, void, replaced, zero and other clients' invoices.
        [Fact]
        public void StatusBalanceAndOverdue()
        {
            // Checked at Mar 1 23:00, the invoice due Mar 1 is still Unpaid, so the due day counts
            // in full; it turns OVERDUE on Mar 2. Paid shows its date as MM/dd/yyyy, a zero total
            // reads "No charge", and the other client's invoice due Jan 1 is already OVERDUE.
            var c = new BillingClient { Id = "c1" };
            var invs = new[] {
                new BillingInvoice { ClientId = "c1", Total = 100, Created = D("2024-02-01"), DueDate = D("2024-03-01") },
                new BillingInvoice { ClientId = "c1", Total = 50, Created = D("2024-02-01"), DueDate = D("2024-03-10") },
                new BillingInvoice { ClientId = "c1", Total = 70, DueDate = D("2024-01-01"), Status = BillingInvoiceStatus.Paid, PaidOn = D("2024-03-05") },
                new BillingInvoice { ClientId = "c1", Total = 30, DueDate = D("2024-01-01"), Status = BillingInvoiceStatus.Void },
                new BillingInvoice { ClientId = "c1", Total = 30, DueDate = D("2024-01-01"), Status = BillingInvoiceStatus.Replaced },
                new BillingInvoice { ClientId = "c1", Total = 0, DueDate = D("2024-01-01") },
                new BillingInvoice { ClientId = "c2", Total = 999, DueDate = D("2024-01-01") } };
            Assert.Equal(new[] { "Unpaid", "Unpaid", "Paid 03/05/2024", "Void", "Replaced", "No charge", "OVERDUE" }, invs.Select(i => BillingMath.StatusText(i, D("2024-03-01 23:00"))));
            Assert.Equal("OVERDUE", BillingMath.StatusText(invs[0], D("2024-03-02")));
            // The balance is 100 + 50 = 150, the two open invoices of c1. Paid, void, replaced,
            // zero and c2's 999 are left out.
            Assert.Equal(150m, BillingMath.Balance(c, invs));
            Assert.False(BillingMath.HasOverdue(c, invs, D("2024-03-01")));
            Assert.True(BillingMath.HasOverdue(c, invs, D("2024-03-02")));
            Assert.Equal("$150.00 OVERDUE", BillingMath.BalanceText(c, invs, D("2024-03-02")));
            // A fresh client owns none of these invoices, so it shows the paid-to-date text.
            Assert.Equal("Paid to date / $0 balance", BillingMath.BalanceText(new BillingClient(), invs, D("2024-03-02")));
        }

        // Clients and add-ons saved on one computer, loaded and applied on another.
        [Fact]
        public void ClientTransferSaveLoadApply()
        {
            string path = Path.Combine(TestHome.Temp(), "book." + ClientTransfer.Extension);
            // The export holds a padded client name, a client whose id "here" already exists
            // locally, a blank-named client, a padded upper-case remote add-on, a new Banner
            // add-on and a blank add-on.
            var file = new ClientExportFile { Computer = "Studio A",
                Clients = { new BillingClient { Id = "a1", Name = " Joe's Diner ", Contact = "Joe", Plan = BillingPlan.PerPlay, PerPlayRate = 7, Period = BillingPeriodKind.Weekly,
                        MediaItems = { new BillingLineItem { Description = "Web", UnitPrice = 9 } }, PendingItems = { new BillingPendingItem { Description = "Far" } } },
                    new BillingClient { Id = "here", Name = "New Shop", Type = BillingClientType.Courtesy,
                        PendingItems = { new BillingPendingItem { Description = "Open" }, new BillingPendingItem { Description = "Done", BilledInvoice = "A2024-0001" } } },
                    new BillingClient { Name = "  " } },
                AddOns = { new BillingCatalogItem { Name = " REMOTE EVENT ", DefaultPrice = 150, Charge = AddOnCharge.PerEvent, Repeats = false }, new BillingCatalogItem { Name = "Banner", DefaultPrice = 20 },
                    new BillingCatalogItem { Name = "" } } };
            ClientTransfer.Save(path, file);
            // Loading drops the blank-named client and the blank add-on but keeps names untrimmed.
            var loaded = ClientTransfer.Load(path);
            Assert.Equal(new[] { " Joe's Diner ", "New Shop" }, loaded.Clients.Select(x => x.Name));
            Assert.Equal(2, loaded.AddOns.Count);

            var data = BillingMath.Load(Path.Combine(TestHome.Temp(), "none.xml"));
            // The local client shares an id with the imported "New Shop" but its name matches the
            // imported diner ignoring case and punctuation. So it is the diner that updates it.
            var local = new BillingClient { Id = "here", Name = "JOES DINER", PendingItems = { new BillingPendingItem { Description = "Mine" } } };
            data.Clients.Add(local);
            // A null pick list takes every client, and true lets matched clients be updated.
            var r = ClientTransfer.Apply(data, loaded, null, true);
            // Counts: one client added, one updated, none kept, Banner added, and the remote
            // add-on updated.
            Assert.Equal("1 1 0 1 1", r.Added + " " + r.Updated + " " + r.Kept + " " + r.AddOnsAdded + " " + r.AddOnsUpdated);
            // The update writes the trimmed imported name and the plan fields but keeps the local
            // id. The local pending items are kept, and the media items arrive as copies, not the
            // loaded objects.
            Assert.Equal("Joe's Diner", local.Name); Assert.Equal("here", local.Id);
            Assert.Equal(7m, local.PerPlayRate); Assert.Equal("Joe", local.Contact); Assert.Equal(BillingPeriodKind.Weekly, local.Period);
            Assert.Equal("Mine", local.PendingItems.Single().Description);
            Assert.Equal("Web", local.MediaItems.Single().Description);
            Assert.NotSame(loaded.Clients[0].MediaItems[0], local.MediaItems[0]);
            // The added client gets a new non-blank id because "here" is taken, and carries only
            // its unbilled pending item. Renaming the loaded client afterwards leaves it alone, so
            // it is a copy.
            var added = data.Clients[1];
            Assert.Equal("New Shop", added.Name); Assert.Equal(BillingClientType.Courtesy, added.Type);
            Assert.NotEqual("here", added.Id); Assert.False(string.IsNullOrWhiteSpace(added.Id));
            Assert.Equal("Open", added.PendingItems.Single().Description);
            loaded.Clients[1].Name = "Changed";
            Assert.Equal("New Shop", added.Name);
            // The padded remote add-on matched the local "Remote event" ignoring case, so the
            // local name stays and the price becomes 150. Banner is appended at the end.
            Assert.Equal("Website homepage ad|0;Social media post|0;Remote event|150;Other|0;Banner|20", string.Join(";", data.Settings.Catalog.Select(x => x.Name + "|" + x.DefaultPrice)));
        }

        // Only picked clients; without updating, matches are kept and add-ons not changed;
        // the first overlapping client is updated but keeps its name when another client answers to the new one.
        [Fact]
        public void ClientTransferApplyPickedKeptAndNameClash()
        {
            // acme answers to "acme co" through its alternate, and acmeCo does so once its
            // trailing punctuation is ignored. Existing returns acme, the first in list order.
            var acme = new BillingClient { Name = "Acme", AlternateNames = "Acme Co", FlatRate = 1 };
            var acmeCo = new BillingClient { Name = "Acme Co.", FlatRate = 2 };
            var data = new BillingData { Clients = { acme, acmeCo }, Settings = { Catalog = { new BillingCatalogItem { Name = "Banner", DefaultPrice = 5 } } } };
            var file = new ClientExportFile { Clients = { new BillingClient { Name = "acme co", FlatRate = 9 }, new BillingClient { Name = "Zed" } },
                AddOns = { new BillingCatalogItem { Name = "banner", DefaultPrice = 50 } } };
            Assert.Same(acme, ClientTransfer.Existing(data.Clients, file.Clients[0]));
            // A name and alternates with no letters give no match, so Existing returns null.
            Assert.Null(ClientTransfer.Existing(data.Clients, new BillingClient { Name = "?", AlternateNames = " , " }));
            // Only the first imported client is picked, so "Zed" is never added. Updating is off,
            // so the match is counted as kept and neither its rate nor the Banner price changes.
            var r = ClientTransfer.Apply(data, file, new[] { file.Clients[0] }, false);
            Assert.Equal("0 0 1 0 0", r.Added + " " + r.Updated + " " + r.Kept + " " + r.AddOnsAdded + " " + r.AddOnsUpdated);
            Assert.Equal(1m, acme.FlatRate); Assert.Equal(5m, data.Settings.Catalog[0].DefaultPrice); Assert.Equal(2, data.Clients.Count);
            // With updating on, acme takes rate 9 and the import's empty alternates. It keeps the
            // name "Acme", since acmeCo already answers to "acme co", and acmeCo is untouched.
            // Banner keeps its local casing and takes price 50.
            r = ClientTransfer.Apply(data, file, new List<BillingClient> { file.Clients[0] }, true);
            Assert.Equal(1, r.Updated); Assert.Equal(1, r.AddOnsUpdated);
            Assert.Equal("Acme", acme.Name); Assert.Equal(9m, acme.FlatRate); Assert.Equal("", acme.AlternateNames); Assert.Equal(2m, acmeCo.FlatRate);
            Assert.Equal("Banner", data.Settings.Catalog.Single().Name); Assert.Equal(50m, data.Settings.Catalog[0].DefaultPrice);
        }

        // Ad plays saved on one computer, loaded (unusable records dropped), planned against what is here, summarised.
        [Fact]
        public void AdPlayTransferSaveLoadPlanSummary()
        {
            string path = Path.Combine(TestHome.Temp(), "plays." + AdPlayTransfer.Extension);
            // Five records are saved; the load keeps three, dropping the blank-client play and the
            // record with no play time.
            AdPlayTransfer.Save(path, new AdPlayExportFile { Computer = " Studio B ", Plays = { P("2024-02-01 10:00:00.4", "joes diner", "Spot A"), P("2024-02-02 09:00", "Acme", "Spot B", true, "Podcast"),
                P("2024-02-01 11:00", "JD Cafe", "Spot A"), P("2024-02-03 09:00", " "), new AdPlayRecord { Client = "Acme" } } });
            var file = AdPlayTransfer.Load(path);
            Assert.Equal(3, file.Plays.Count);
            var clients = new[] { new BillingClient { Name = "Joe's Diner", AlternateNames = "JD Cafe" } };
            var here = new List<AdPlayRecord> { P("2024-02-01 10:00:00.9", "Joe's Diner", " spot a ") };
            // Each imported name is mapped through BillingName, so "joes diner" and "JD Cafe"
            // become the client's billing name. The 10:00:00.4 play duplicates the local
            // 10:00:00.9 play with the same client and an event equal ignoring case and padding,
            // so it is skipped.
            var plan = AdPlayTransfer.Plan(here, file, n => AdClientChoices.BillingName(clients, n));
            Assert.Equal(1, plan.Skipped);
            Assert.Equal("Joe's Diner|Spot A|Studio B;Acme|Spot B|Studio B", string.Join(";", plan.Added.Select(a => a.Client + "|" + a.Event + "|" + a.ImportedFrom)));
            Assert.True(plan.Added[1].Manual); Assert.Equal("Podcast", plan.Added[1].Source);
            // First and Last cover only the added plays: the 11:00 play and the Feb 2 podcast
            // entry. ImportedFrom takes the trimmed computer name.
            Assert.Equal(D("2024-02-01 11:00"), plan.First); Assert.Equal(D("2024-02-02 09:00"), plan.Last);
            // The summary lists counts per client, sorted by name and joined with ", ".
            Assert.Equal("Acme 1, Joe's Diner 1", AdPlayTransfer.Summary(plan));
        }

        // A duplicate is the same client key and event within a second, across second buckets and within the file itself.
        [Fact]
        public void AdPlayPlanSkipsDuplicatesWithinASecond()
        {
            // The null local entry is skipped without an exception.
            var here = new[] { P("2024-01-01 10:00:00.9", "Acme", "Spot A"), null };
            // In time order: the 01.2 "ACME!" play is 0.3 s after the local 00.9 play, so it is a
            // duplicate across second buckets. The 01.9 play is exactly one second after, so it is
            // added. The 01.95 play falls within a second of that file play and is skipped. The
            // blank computer name gives "another computer" unless a record carries its own
            // ImportedFrom, which appears trimmed.
            var file = new AdPlayExportFile { Computer = " ", Plays = {
                P("2024-01-01 10:00:01.2", "ACME!", " spot a "), P("2024-01-01 10:00:01.95", "Acme", "Spot A"), P("2024-01-01 10:00:01.9", "Acme", "Spot A"),
                P("2024-01-01 10:00:00.9", "Acme", "Spot B"), P("2024-01-01 10:00:00.9", " Beta ", "Spot A") } };
            file.Plays[4].ImportedFrom = " Studio C ";
            var plan = AdPlayTransfer.Plan(here, file, null);
            Assert.Equal(2, plan.Skipped);
            Assert.Equal("Acme|Spot B|another computer;Beta|Spot A|Studio C;Acme|Spot A|another computer",
                string.Join(";", plan.Added.Select(a => a.Client + "|" + a.Event + "|" + a.ImportedFrom)));
            Assert.Equal(D("2024-01-01 10:00:00.9"), plan.First); Assert.Equal(D("2024-01-01 10:00:01.9"), plan.Last);
            Assert.Equal("Acme 2, Beta 1", AdPlayTransfer.Summary(plan));
            // An empty file leaves First at DateTime.MaxValue and an empty summary.
            var none = AdPlayTransfer.Plan(here, new AdPlayExportFile(), null);
            Assert.Equal(DateTime.MaxValue, none.First); Assert.Equal("", AdPlayTransfer.Summary(none));
        }

        // The ad report: billing clients counted in their last finished period, others in the
        // shown range, then totals by client, week and day.
        [Fact]
        public void AdReportFiltersByPeriodAndTotals()
        {
            // Anchored on Monday Jan 1, weekly: on Jan 17 the week in progress is Jan 15–21, so
            // the client's plays count only from Jan 8 00:00 to Jan 14 23:59. Jan 7 and Jan 15
            // drop out.
            var clients = new[] { new BillingClient { Name = "Acme", AlternateNames = "Acme Co", Period = BillingPeriodKind.Weekly, PeriodStart = D("2024-01-01") } };
            var recs = new[] { P("2024-01-07 23:59", "Acme"), P("2024-01-08 00:00", " acme"), P("2024-01-10 12:00", "Acme Co"), P("2024-01-14 23:59", "ACME"),
                P("2024-01-15 00:00", "Acme"), P("2023-12-31 23:59", "Zed"), P("2024-01-01 00:00", "Zed"), P("2024-01-16 00:00", "zed"), P("2024-01-16 12:00", "Zed"), null };
            int billing, other;
            // Plays with no billing client keep the shown range, where Jan 16 00:00 is in but Jan
            // 16 12:00 and Dec 31 are out, so the end bound acts as an instant. The null record is
            // skipped.
            var shown = AdReportPeriods.Filter(recs, clients, D("2024-01-17 15:00"), true, D("2024-01-01"), D("2024-01-16"), out billing, out other);
            Func<AdPlayRecord, string> f = r => r.PlayedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " " + r.Client;
            Assert.Equal(new[] { "2024-01-01 00:00 Zed", "2024-01-08 00:00  acme", "2024-01-10 12:00 Acme Co", "2024-01-14 23:59 ACME", "2024-01-16 00:00 zed" }, shown.Select(f));
            Assert.Equal(2, billing); Assert.Equal(1, other);
            // With the flag false and the range a single instant, the client keeps only its Jan 15
            // play, in the week that holds Jan 17. Zed keeps only its play at Jan 1 00:00.
            Assert.Equal(new[] { "2024-01-01 00:00 Zed", "2024-01-15 00:00 Acme" },
                AdReportPeriods.Filter(recs, clients, D("2024-01-17"), false, D("2024-01-01"), D("2024-01-01"), out billing, out other).Select(f));
            var old = CultureInfo.CurrentCulture;
            // The invariant culture fixes the MM/dd/yyyy dates and day names in the expected rows.
            // The finally block restores the culture even if an assertion throws.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The two extra plays join the shown ones. " acme", "ACME " and "ACME" form one
                // group labelled by the first record in input order, while "Acme Co" stays
                // separate, since no clients are passed. Sunday Jan 7 falls in the week of Monday
                // Jan 1. Each group lists its total with first–last dates, then weeks, then days.
                var rows = AdReportTotals.Compute(shown.Concat(new[] { P("2024-01-07 09:00", "ACME "), P("2024-01-08 09:00", "Zed") }).ToList());
                Assert.Equal(new[] { " acme|TOTAL|01/07/2024 – 01/14/2024|3", " acme|Week of|01/01/2024|1", " acme|Week of|01/08/2024|2", " acme|Day|Sun 01/07/2024|1",
                    " acme|Day|Mon 01/08/2024|1", " acme|Day|Sun 01/14/2024|1", "Acme Co|TOTAL|01/10/2024 – 01/10/2024|1", "Acme Co|Week of|01/08/2024|1", "Acme Co|Day|Wed 01/10/2024|1",
                    "Zed|TOTAL|01/01/2024 – 01/16/2024|3", "Zed|Week of|01/01/2024|1", "Zed|Week of|01/08/2024|1", "Zed|Week of|01/15/2024|1",
                    "Zed|Day|Mon 01/01/2024|1", "Zed|Day|Mon 01/08/2024|1", "Zed|Day|Tue 01/16/2024|1" },
                    rows.Select(r => r.Client + "|" + r.Period + "|" + r.Date + "|" + r.Plays));
            }
            finally { CultureInfo.CurrentCulture = old; }
        }

        // Client choices (active or in use, then other names), matching that prefers active clients, play matching, billing names.
        [Fact]
        public void AdClientChoicesBuildMatchAndNames()
        {
            var oldAcme = new BillingClient { Name = "Acme", AlternateNames = "Acme Radio", Active = false };
            var acme = new BillingClient { Name = "ACME " };
            var gone = new BillingClient { Name = "Gone", AlternateNames = "Gone Inc", Active = false };
            // Inactive clients drop out unless named in the third list, as Gone is through "Gone
            // Inc." with the dot ignored. The blank-named client and the null entry are skipped.
            var billing = new[] { oldAcme, acme, new BillingClient { Name = "Old Co", Active = false }, gone, new BillingClient { Name = " " }, null, new BillingClient { Name = "zeta" } };
            // Second-list names that answer to a billing client, active or not, add no entry.
            // "walk-in" and " Walk In " fold into the single entry "Walk In", placed after the
            // clients.
            Assert.Equal(new[] { "ACME", "Gone", "zeta", "Walk In" }, AdClientChoices.Build(billing, new[] { "Acme Radio", "walk-in", " Walk In ", "", null, "old co" }, new[] { "Gone Inc." }));
            // "acme!" answers to both acme clients and the active one wins. "ACME radio" answers
            // only through the inactive client's alternate, and "?!" answers to nothing.
            Assert.Same(acme, AdClientChoices.Match(billing, "acme!"));
            Assert.Same(oldAcme, AdClientChoices.Match(billing, "ACME radio"));
            Assert.Null(AdClientChoices.Match(billing, "?!"));
            // Two play names match when they resolve to the same billing client, as the alternate
            // and main names do. "Acme Radio" and "ACME" resolve to different clients, so they do
            // not. Names outside the client list, and blank ones, never match, even when they
            // differ only in punctuation.
            Assert.True(AdClientChoices.PlayMatches(billing, " acme radio", "Acme Radio "));
            Assert.True(AdClientChoices.PlayMatches(billing, "GONE INC", "gone"));
            Assert.False(AdClientChoices.PlayMatches(billing, "Acme Radio", "ACME"));
            Assert.False(AdClientChoices.PlayMatches(billing, "Walk-in", "walk in"));
            Assert.False(AdClientChoices.PlayMatches(billing, "Acme", " "));
            // BillingName returns the owning client's trimmed name, with punctuation ignored and
            // the active client preferred. An unknown name comes back trimmed, and null gives an
            // empty string.
            Assert.Equal("Gone", AdClientChoices.BillingName(billing, "gone inc"));
            Assert.Equal("ACME", AdClientChoices.BillingName(billing, "a.c.m.e"));
            Assert.Equal("Walk In", AdClientChoices.BillingName(billing, " Walk In "));
            Assert.Equal("", AdClientChoices.BillingName(billing, null));
        }
    }
}
