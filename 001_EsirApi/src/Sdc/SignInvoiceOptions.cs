/*
 * Holds two signing options, both typed as strings.
 */
namespace Esir.Api.Sdc
{
    public class SignInvoiceOptions
    {
        public string OmitQRCodeGen { get; set; }
        public string OmitTextualRepresentation { get; set; }
    }
}
