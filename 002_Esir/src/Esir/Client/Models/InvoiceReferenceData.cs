using Esir.Api.Sdc;

namespace Esir.Client.Models;

/// <summary>
/// The referenced invoice chosen in the AddReference dialog, handed back to IssueInvoice.
/// </summary>
public class InvoiceReferenceData
{
    public string? InvoiceNumber { get; set; }
    public DateTime? DocumentDateTime { get; set; }
    public decimal? AdvancedPaymentAmount { get; set; }
    public decimal? AdvancedPaymentTaxAmount { get; set; }
    public int? RefInvoiceId { get; set; }
    public TransactionType TransactionType { get; set; }
    public InvoiceType InvoiceType { get; set; }
    public string? ReferentDocumentNumber { get; set; }
    public bool UsingVoucher { get; set; }
    public decimal? VoucherAmount { get; set; }
}
