/*
 * Request payload for issuing an invoice: text lines, invoice and transaction type, payments,
 * buyer and cashier data, referent document, advance amounts and items. All members are plain
 * auto-properties with no checks of their own.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class IssueInvoiceRequest
{
    public string[]? TextBefore { get; set; }
    public string[]? TextAfter { get; set; }
    public string? RequestId { get; set; }
    public string? AcceptLanguages { get; set; }
    public DateTime? DateAndTimeOfIssue { get; set; }
    /// <summary>
    /// Non-nullable, so an omitted value defaults to the enum's zero member.
    /// </summary>
    public InvoiceType InvoiceType { get; set; }
    public TransactionType TransactionType { get; set; }
    public SignInvoicePayment[]? Payment { get; set; }
    public string? Cashier { get; set; }
    public string? BuyerId { get; set; }
    public string? BuyerCostCenterId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? ReferentDocumentNumber { get; set; }
    public DateTime? ReferentDocumentDT { get; set; }
    public decimal? AdvancedPaymentAmount { get; set; }
    public decimal? AdvancedPaymentTaxAmount { get; set; }
    /// <summary>
    /// Items with updated UnitPrice if added automatically
    /// </summary>
    public InvoiceItem[]? Items { get; set; }
    public decimal? TotalPaidAmount { get; set; }
}
