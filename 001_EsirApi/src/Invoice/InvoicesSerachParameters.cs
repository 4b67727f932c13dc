
/*
 * Identifies one invoice by its total counter and the SignedBy identifier.
 */
namespace Esir.Api.Invoice
{
    public class InvoicesSerachParameters
    {
        public int TotalCounter { get; set; }
        public string SignedBy { get; set; }
    }
}
