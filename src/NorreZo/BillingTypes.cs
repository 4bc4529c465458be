using System;
using System.Collections.Generic;

namespace NorreZo
{
    // The names are the XML file format; the zero value is what a field without an initialiser holds.
    public enum BillingPlan { FlatRate, PerPlay, FlatWithPlays }
    public enum BillingPeriodKind { Monthly, EveryTwoWeeks, Weekly, Quarterly }
    public enum BillingDiscountKind { None, Amount, Percent }
    public enum ProposalDiscountKind { None, Percent, Amount, FreeMonths }
    public enum BillingInvoiceStatus { Unpaid, Paid, Void, Replaced }
    public enum InvoicePlaysShown { None, Count, CountAndList }
    public enum BillingClientType { Client, Courtesy, Partner }
    public enum AddOnCharge { PerPeriod, PerEvent, OneTime }
    public enum PendingBillWhen { NextInvoice, BeforeEvent, AfterEvent }

    public class BillingProposal
    {
        public List<ProposalOption> Options = new List<ProposalOption>();
        public List<ProposalHistoryEntry> History = new List<ProposalHistoryEntry>();
    }
    public class ProposalOption
    {
        public List<BillingLineItem> AddOns = new List<BillingLineItem>();
    }
    public class ProposalHistoryEntry
    {
    }

    // One computer's ad plays, as saved to an .rcads file.
    public class AdPlayExportFile
    {
        public string Computer = "";
        public List<AdPlayRecord> Plays = new List<AdPlayRecord>();
    }

    // What an ad play import would do, worked out before anything changes.
    public class AdPlayImportPlan
    {
        public List<AdPlayRecord> Added = new List<AdPlayRecord>();
        public int Skipped;
        public Dictionary<string, int> PerClient = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public DateTime First = DateTime.MaxValue;
        public DateTime Last = DateTime.MinValue;
    }
}
