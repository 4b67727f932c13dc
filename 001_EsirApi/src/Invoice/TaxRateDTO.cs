/*
 * Holds one tax line for a report, and a label text that tags the invoice and transaction kind.
 */
using Esir.Api.Sdc;

namespace Esir.Api.Invoice
{
    public class TaxRateDTO
    {

        public string TaxLabel { get; set; }

        /// <summary>
        /// Appends two letters. The first is A for Advance invoices and P for all others. The
        /// second is P when TransactionType is 0 and R otherwise. For example, label "X" on an
        /// advance invoice with transaction 0 gives "X (AP)".
        /// </summary>
        public string TaxLabelText => string.Format(TaxLabel + " (" + (InvoiceType == InvoiceType.Advance ? "A" : "P") + ((int)TransactionType == 0 ? "P" : "R") + ")");

        public string TaxCategoryName { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxAmount { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public TransactionType TransactionType { get; set; }
    }


}
