/*
 * Request data pairing an optional RequestId string with an integer InvoiceId.
 */
namespace Esir.Api;

public class CheckIsInvoiceSignedRequest
{
    public string? RequestId { get; set; }
    public int InvoiceId { get; set; }
}
