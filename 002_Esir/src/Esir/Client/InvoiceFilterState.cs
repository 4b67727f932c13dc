using Esir.Api.Sdc;

namespace Esir.Client;

/// <summary>
/// The invoice list filters, kept in session storage while the user moves between pages.
/// </summary>
public class InvoiceFilterState
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string? InvoiceNumber { get; set; }
    public bool ShowDefective { get; set; }
    public TransactionType? TransactionType { get; set; }
    public List<InvoiceType?>? InvoiceType { get; set; }
}
