/*
 * Pairs a request id and accepted languages with a SignInvoice, which starts non-null.
 */
using Esir.Api.Sdc;
namespace Esir.Core
{
    public class SignInvoiceRequest
    {
        public string RequestId { get; set; }

        public string AcceptLanguages { get; set; }

        public SignInvoice Invoice { get; set; } = new SignInvoice();
    }
}
