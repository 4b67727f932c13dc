/*
 * Pairs an InvoiceType and a TransactionType with an optional ButtonText string.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class ChoosenInvoiceType
{
    public InvoiceType InvoiceType { get; set; }
    public TransactionType TransactionType { get; set; }
    public string? ButtonText { get; set; }
}
