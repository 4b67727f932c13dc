/*
 * Pairs an optional payment type name with its decimal Amount.
 */
namespace Esir.Api;

public class EsirInvoicePaymentPrint
{
    public string? PaymentTypeName { get; set; }
    public decimal Amount { get; set; }
}
