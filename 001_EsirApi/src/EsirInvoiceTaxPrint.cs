/*
 * Holds one tax line for a printed invoice: its label, category name, rate and amount.
 */
using Esir.Api.Sdc;

namespace Esir.Api
{
    public class EsirInvoiceTaxPrint
    {
        public string Label { get; set; }
        public string CategoryName { get; set; }
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
    }

}
