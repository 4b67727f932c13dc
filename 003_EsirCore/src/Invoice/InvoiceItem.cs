/*
 * Carries one invoice line with no logic of its own: invoice id, GTIN and code, name, unit,
 * quantity, unit price, label and total amount.
 */
using Esir.Api;

namespace Esir.Core.Invoice
{
    public class InvoiceItem
    {
        public int InvoiceId { get; set; }
        public string Gtin { get; set; }
        public string Name { get; set; }
        public string MeasurementUnit { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public string Label { get; set; }
        public decimal TotalAmount { get; set; }
        public string Code { get; set; }
    }
}
