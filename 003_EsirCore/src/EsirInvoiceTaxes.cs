/*
 * One invoice tax line: label, category, rate and amount, keyed by InvoiceId; CategoryType is
 * optional.
 */
namespace Esir.Core
{
    public class EsirInvoiceTaxes
    {
        public int InvoiceId { get; set; }

        public string Label { get; set; }

        public string CategoryName { get; set; }

        public int? CategoryType { get; set; }

        public decimal Rate { get; set; }

        public decimal Amount { get; set; }
    }
}
