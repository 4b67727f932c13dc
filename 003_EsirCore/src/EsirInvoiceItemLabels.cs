/*
 * Links one tax label string to an invoice item by its id.
 */
namespace Esir.Core
{
    public class EsirInvoiceItemLabels
    {
        public int InvoiceItemId { get; set; }

        public string Label { get; set; }
    }
}
