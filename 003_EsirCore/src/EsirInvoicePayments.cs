/*
 * One invoice payment: its type and amount, keyed by InvoiceId.
 */
using Esir.Api.Sdc;
namespace Esir.Core
{
    public class EsirInvoicePayments
    {
        public int InvoiceId { get; set; }
        public PaymentType PaymentType { get; set; }

        public decimal Amount { get; set; }
    }
}
