/*
 * Holds one payment line of an invoice for a payment-type report: the amount, payment type and
 * invoice kind.
 */
using Esir.Api.EnumWrappers;
using Esir.Api.Sdc;

namespace Esir.Api.Invoice
{
    public class EsirInvoicePaymentTypeReport
    {
        public int InvoiceId { get; set; }
        public PaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
        public TransactionType TransactionType { get; set; }
        public InvoiceType InvoiceType { get; set; }
    }
}
