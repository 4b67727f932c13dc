using Esir.Api.Sdc;
namespace Esir.Core
{
    /// <summary>
    /// Class needed to wrote advance invoice/invoice before sign type of invoice/invoice in voucher csv file
    /// </summary>

    public class AdvanceInvoiceInfo
    {
        /// <summary>
        /// Carries only the payments, taxes and items, not the full EsirInvoice.
        /// </summary>
        public EsirInvoicePayments[] Payment { get; set; }

        public EsirInvoiceTaxes[] TaxItems { get; set; }
        public EsirInvoiceItem[] Items { get; set; }
    }
}
