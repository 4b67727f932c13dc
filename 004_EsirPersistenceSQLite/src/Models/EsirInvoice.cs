/*
 * Stored form of an issued invoice: request and buyer data, the counters and signing data recorded
 * for it, totals, and lists of item, payment and tax rows that point back through InvoiceId. The
 * text lines before and after the body are each held as one ';'-joined string. Two read-only
 * properties build display strings from the stored counters and signers on every read, and the
 * mappers do not copy them.
 */
using Esir.Api.Sdc;

namespace Esir.Persistence.SQLite.Models;

public class EsirInvoice
{
    public int Id { get; set; }

    /// <summary>
    /// Holds the lines joined with ';'; the core mapper stores an empty string when there are none.
    /// </summary>
    public string? TextBefore { get; set; }

    public string? TextAfter { get; set; }

    public string? RequestId { get; set; }

    public string? ExternalRequestId { get; set; }

    public string? AcceptLanguages { get; set; }

    public DateTime? DateTimeOfIssue { get; set; }

    public InvoiceType InvoiceType { get; set; }

    public TransactionType TransactionType { get; set; }

    public string? Cashier { get; set; }

    public string? BuyerId { get; set; }

    public string? BuyerCostCenterId { get; set; }

    public string? EsirInvoiceNumber { get; set; }

    public string? ReferentDocumentNumber { get; set; }

    public DateTime? ReferentDocumentDateTime { get; set; }


    /// <summary>
    /// The null! initialisers leave these lists null until assigned, and the core read mapper then
    /// leaves the matching arrays null too.
    /// </summary>
    public List<EsirInvoiceItem> Items { get; set; } = null!;

    public List<EsirInvoicePayment> Payments { get; set; } = null!;

    public List<EsirInvoiceTax> Taxes { get; set; } = null!;

    public string RequestedBy { get; set; } = null!;

    public string SignedBy { get; set; } = null!;

    public string SdcDateTime { get; set; } = null!;

    /// <summary>
    /// Transaction counter, a slash, the total counter, then the extension: 5, 12 and "X" give
    /// "5/12X", and a null extension adds nothing, giving "5/12".
    /// </summary>
    public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}";

    public string? InvoiceCounterExtension { get; set; } = null!;

    /// <summary>
    /// RequestedBy "AB", SignedBy "CD" and TotalCounter 12 give "AB-CD-12".
    /// </summary>
    public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";

    public uint TotalCounter { get; set; }

    public uint TransactionTypeCounter { get; set; }

    public decimal TotalAmount { get; set; }

    public string VerificationUrl { get; set; } = null!;

    public string ExternalInvoiceNumber { get; set; } = null!;

    public string LocationName { get; set; } = null!;

    public string Tin { get; set; } = null!;

    public string OrganizationName { get; set; } = null!;

    public string Address { get; set; } = null!;

    public string City { get; set; } = null!;

    public decimal? AdvancedPaymentAmount { get; set; }

    public decimal? AdvancedPaymentTaxAmount { get; set; }

    public decimal? TotalPaidAmount { get; set; }

    public string SdcRequest { get; set; } = null!;

    public string SdcResponse { get; set; } = null!;

    public DateTime Created { get; set; }

    public bool IsVoucher { get; set; }
}
