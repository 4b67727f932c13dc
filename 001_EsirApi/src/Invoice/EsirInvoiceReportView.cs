/*
 * Holds the data for a summary invoice report: the period, the company header, tax lines,
 * per-payment-type totals and net amounts.
 */
using Esir.Api.Sdc;
using System.Collections.Generic;

namespace Esir.Api.Invoice
{
    public class EsirInvoiceReportView
    {
        public string DateDailyReport { get; set; }
        public string Cashier { get; set; }

        public PeriodicDate PeriodicDate { get; set; }


        public decimal TotalTaxAmount { get; set; }
        public decimal TotalAdvPaymentAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal Refund { get; set; }
        /// <summary>
        /// Net amount. TotalAmount 1000 with Refund 150 gives 850.
        /// </summary>
        public decimal Total => TotalAmount - Refund;

        public string OrganizationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Tin { get; set; }

        public List<TaxRateDTO> InovicesTaxes { get; set; }

        public Dictionary<string, decimal> PaymentTypesTotalAmount { get; set; }
    }
}
