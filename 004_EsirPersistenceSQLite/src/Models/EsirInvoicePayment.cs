/*
 * Stored payment of an invoice: an amount and a payment type, linked by InvoiceId.
 */
using Esir.Api.Sdc;

namespace Esir.Persistence.SQLite.Models;

public class EsirInvoicePayment
{
    public int Id { get; set; }

    public int InvoiceId { get; set; }

    public decimal Amount { get; set; }

    public PaymentType PaymentType { get; set; }
}
