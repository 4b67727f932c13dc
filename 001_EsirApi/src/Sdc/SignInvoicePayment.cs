/*
 * Holds one payment in a signing request: its type and amount.
 */
namespace Esir.Api.Sdc
{
    public class SignInvoicePayment
    {
        public PaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
    }
}
