/*
 * Holds one invoice line: product identifiers, quantity, unit price, tax labels and line total,
 * tied to its invoice by InvoiceId.
 */
using Esir.Api.Sdc;
namespace Esir.Core
{
    public class EsirInvoiceItem
    {
        public int InvoiceId { get; set; }
        public string Gtin { get; set; }

        public string Name { get; set; }

        public string MeasurementUnit { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public EsirInvoiceItemLabels[] Labels { get; set; }

        public decimal TotalAmount { get; set; }

        public string Code { get; set; }
    }
}
