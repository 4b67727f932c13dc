/*
 * Result of issuing an invoice, holding signer data, counters, totals, tax items and location
 * details. InvoiceCounter and InvoiceNumber are built from stored fields on each read.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class IssueInvoiceResponse
{
    public string? RequestedBy { get; set; }
    public string? SignedBy { get; set; }
    public string? SdcDateTime { get; set; }
    /// <summary>
    /// Puts a slash before the extension, e.g. 5, 12 and "AB" give "5/12/AB"; a null extension
    /// leaves a trailing slash, "5/12/".
    /// </summary>
    public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}/{InvoiceCounterExtension}";
    public string? InvoiceCounterExtension { get; set; }
    public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
    public string? VerificationUrl { get; set; }
    public uint TotalCounter { get; set; }
    public uint TransactionTypeCounter { get; set; }
    public decimal TotalAmount { get; set; }
    public SignInvoiceTaxItem[]? TaxItems { get; set; }
    public string? LocationName { get; set; }
    public string? OrganizationName { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Tin { get; set; }
    public int InvoiceId { get; set; }
    public bool InvoiceSentToPrinter { get; set; }
}
