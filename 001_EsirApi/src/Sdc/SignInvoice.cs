/*
 * Carries one invoice to the signing device as a single object: header values, an earlier document
 * referenced by number and time, and the payment and item arrays. Every reference-typed and date
 * field may stay null, while InvoiceType and TransactionType default to Normal and Sale.
 */
namespace Esir.Api.Sdc;

/// <summary>
/// The invoice as it is sent to the signing device.
/// </summary>
public class SignInvoice
{
    public DateTime? DateAndTimeOfIssue { get; set; }
    public string? Cashier { get; set; }
    public string? BuyerId { get; set; }
    public string? BuyerCostCenterId { get; set; }
    public InvoiceType InvoiceType { get; set; }
    public TransactionType TransactionType { get; set; }
    public SignInvoicePayment[]? Payment { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? ReferentDocumentNumber { get; set; }
    public DateTime? ReferentDocumentDT { get; set; }
    public SignInvoiceOptions? Options { get; set; }
    public SignInvoiceItem[]? Items { get; set; }
}
