/*
 * Holds only a request identifier.
 */
namespace Esir.Api.Sdc
{
    public class GetLastSignedInvoice
    {
        public string RequestId { get; set; }
    }
}
