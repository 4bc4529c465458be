/*
 * Plain data classes for billing: a station's settings and price catalog, clients with their
 * rates, contract media and pending one-off charges, and the invoices and proposals gathered under
 * BillingData. Pending items become invoice lines through ToLine, and each line works out its own
 * charge in Amount. The computed properties carry XmlIgnore, so XmlSerializer skips them and they
 * are rebuilt from the stored fields after loading.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorreZo
{
    public class BillingCatalogItem
    {
        public string Name = "";
        public decimal DefaultPrice;
        public AddOnCharge Charge;
        public bool FlatPrice;
        public bool Repeats = true;
        public PendingBillWhen BillWhen = PendingBillWhen.BeforeEvent;
    }
    public class BillingPendingItem
    {
        /// <summary>
        /// Each new item gets a fresh 32-hex-digit GUID with no hyphens. When an item is
        /// deserialized, the stored Id replaces this one.
        /// </summary>
        public string Id = Guid.NewGuid().ToString("N");
        public string Description = "";
        public decimal Quantity = 1;
        public decimal UnitPrice;
        public AddOnCharge Charge = AddOnCharge.PerEvent;
        public bool FlatPrice;
        public bool Included;
        public PendingBillWhen When;
        /// <summary>
        /// EventDate defaults to today, but ToLine only prints it when HasEventDate is true.
        /// </summary>
        public DateTime EventDate = DateTime.Today;
        public bool HasEventDate;
        public DateTime BilledOn;
        public string BilledInvoice = "";
        /// <summary>
        /// An item counts as billed once BilledInvoice holds any non-whitespace text. Clearing that
        /// string marks the item unbilled again.
        /// </summary>
        [XmlIgnore] public bool Billed { get { return !string.IsNullOrWhiteSpace(BilledInvoice); } }
        /// <summary>
        /// This is a shallow member-by-member copy. The copy keeps the same Id and billing state as
        /// the source.
        /// </summary>
        public BillingPendingItem Copy() { return (BillingPendingItem)MemberwiseClone(); }
        /// <summary>
        /// The description gains " (MM/dd/yyyy)" using invariant culture, so the date text reads
        /// the same on any system locale. Repeats is forced false, which makes the line a one-time
        /// charge. IsAirplay is left false, and Id, BilledOn and BilledInvoice are not carried
        /// over.
        /// </summary>
        public BillingLineItem ToLine() { return new BillingLineItem { Description = Description + (HasEventDate ? " (" + EventDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + ")" : ""), Quantity = Quantity, UnitPrice = UnitPrice, FlatPrice = FlatPrice, Included = Included, Repeats = false, Charge = Charge, BillWhen = When }; }
    }
    public class BillingLineItem
    {
        public string Description = "";
        public decimal Quantity = 1;
        public decimal UnitPrice;
        public bool Repeats = true;
        public bool Included;
        public bool IsAirplay;
        public PendingBillWhen BillWhen = PendingBillWhen.BeforeEvent;
        public AddOnCharge Charge;
        public bool FlatPrice;
        /// <summary>
        /// A line is free when it is marked Included, or when it is not airplay and its price is
        /// zero. A zero-priced airplay line is not treated as included.
        /// </summary>
        [XmlIgnore] public bool IsIncluded { get { return Included || (!IsAirplay && UnitPrice == 0); } }
        /// <summary>
        /// Included lines cost 0. A flat line charges UnitPrice once, whatever its Quantity.
        /// Otherwise the line charges Quantity × UnitPrice: for example, 3 × 12.50 passes 37.50 to
        /// BillingMath.Money, while the same line marked flat passes 12.50.
        /// </summary>
        [XmlIgnore] public decimal Amount { get { return IsIncluded ? 0 : (FlatPrice ? BillingMath.Money(UnitPrice) : BillingMath.Money(Quantity * UnitPrice)); } }
        public BillingLineItem Copy() { return (BillingLineItem)MemberwiseClone(); }
    }
    public class BillingYearCounter
    {
        public int Year;
        public int Last;
    }
    public class BillingSettings
    {
        public int LastProposalNumber;
        public string Prefix = "";
        public string StationName = "";
        public string CallLetters = "";
        public string Address = "";
        public string Phone = "";
        public string Email = "";
        public string Website = "";
        public string LogoFile = "";
        public string PayableTo = "";
        public string PaymentTerms = "Please remit within 30 days";
        public int DueDays = 30;
        public List<BillingCatalogItem> Catalog = new List<BillingCatalogItem>();
        public List<BillingYearCounter> Counters = new List<BillingYearCounter>();
        public string ProposalTerms = "Prices are for the dates and length shown. Spots air within the agreed dayparts; exact times are not guaranteed. Either party may end the agreement with 30 days' written notice. Accepted proposals are billed on the schedule shown, starting on the start date.";
        public int ProposalValidDays = 30;
    }
    public class BillingClient
    {
        public string Id = Guid.NewGuid().ToString("N");
        public string Name = "";
        public string AlternateNames = "";
        public string Contact = "";
        public string Email = "";
        public string Phone = "";
        public string Address = "";
        public string Notes = "";
        public bool Active = true;
        public BillingPlan Plan;
        public decimal FlatRate;
        public decimal PerPlayRate;
        public int IncludedPlays;
        public bool HasPodcastRate;
        public decimal PodcastRate;
        public int TargetPlays;
        public BillingPeriodKind Period;
        /// <summary>
        /// The billing period defaults to the first day of the month in which the client object is
        /// created.
        /// </summary>
        public DateTime PeriodStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        public int DueDays = -1;
        public bool HasContract;
        public DateTime ContractStart = DateTime.Today;
        /// <summary>
        /// A new contract runs from today to the same day one year later. Both are evaluated when
        /// each client is constructed.
        /// </summary>
        public DateTime ContractEnd = DateTime.Today.AddYears(1);
        public bool BillInAdvance;
        public List<BillingLineItem> MediaItems = new List<BillingLineItem>();
        public ProposalDiscountKind ContractDiscountKind;
        public decimal ContractDiscountValue;
        public string ContractDiscountLabel = "";
        public List<BillingPendingItem> PendingItems = new List<BillingPendingItem>();
        public InvoicePlaysShown InvoicePlays;
        public bool ShowValue = true;
        public bool ShowPayableTo = true;
        public BillingClientType Type;
        /// <summary>
        /// Returning Name lets list controls and string formatting show the client by name.
        /// </summary>
        public override string ToString() { return Name; }
    }
    public class BillingInvoice
    {
        public string Number = "";
        public string ClientId = "";
        public string ClientName = "";
        public string ClientContact = "";
        public string ClientEmail = "";
        public string ClientPhone = "";
        public string ClientAddress = "";
        /// <summary>
        /// Created holds the full date and time of construction, unlike the date-only defaults
        /// elsewhere in this file.
        /// </summary>
        public DateTime Created = DateTime.Now;
        public DateTime PeriodFrom;
        public DateTime PeriodTo;
        public DateTime DueDate;
        public int Plays;
        public string PlanText = "";
        public List<DateTime> PlayTimes = new List<DateTime>();
        public List<string> PlayEvents = new List<string>();
        public bool IncludePlayList;
        public InvoicePlaysShown PlaysShown;
        public int PromisedPlays;
        public bool NoCharge;
        public bool ShowValue = true;
        public bool ShowPayableTo = true;
        public BillingClientType ClientType;
        public decimal Value;
        public List<BillingLineItem> Lines = new List<BillingLineItem>();
        public BillingDiscountKind DiscountKind;
        public decimal DiscountValue;
        public string DiscountReason = "";
        /// <summary>
        /// Subtotal, Discount and Total are stored values that nothing in this class recalculates
        /// from Lines. Whatever builds the invoice must set them together.
        /// </summary>
        public decimal Subtotal;
        public decimal Discount;
        public decimal Total;
        public BillingInvoiceStatus Status;
        public DateTime PaidOn;
        public decimal PaidAmount;
        public string PaymentNote = "";
        public string StatusNote = "";
    }
    /// <summary>
    /// BillingData is the root object that holds settings, clients, invoices and proposals. Each
    /// list starts empty rather than null when the object is created.
    /// </summary>
    public class BillingData
    {
        public BillingSettings Settings = new BillingSettings();
        public List<BillingClient> Clients = new List<BillingClient>();
        public List<BillingInvoice> Invoices = new List<BillingInvoice>();
        public List<BillingProposal> Proposals = new List<BillingProposal>();
    }
}
