/*
 * Holds all values needed to print a periodic or detailed report. The advance, turnover and
 * cash-balance totals are computed the same way as in EsirInvoiceDetailedReport.
 * TotalPaymentTypesAmount is settable here instead of computed, so the code that fills this object
 * must supply it.
 */
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using System;
using System.Collections.Generic;

namespace Esir.Api.Print
{
    public class EsirReportPrint
    {
        /// <summary>
        /// Set once, when the object is created, from the local clock in day.month.year 24-hour
        /// time with seconds. It is not updated when the report is printed later.
        /// </summary>
        public string DatePrint { get; set; } = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");


        public EsirReportPrint()
        {
        }
        public string EsirReportTitle { get; set; }
        public PeriodicDate PeriodicDate { get; set; }
        public string OrganizationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Tin { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal Refund { get; set; }
        public decimal TotalTaxAmount { get; set; }

        public List<TaxRateDTO> InovicesTaxes { get; set; }

        public Dictionary<string, decimal> PaymentTypesTotalAmount { get; set; }

        public decimal AdvanceSale { get; set; }
        public decimal AdvanceRefund { get; set; }
        public decimal AdvanceRealization { get; set; }

        /// <summary>
        /// Always equals AdvanceSale minus AdvanceRefund. Sale 100, refund 30 and realization 20
        /// give 70.
        /// </summary>
        public decimal AdvanceTotal => AdvanceSale - AdvanceRealization - AdvanceRefundReal;
        public decimal AdvanceRefundReal => AdvanceRefund - AdvanceRealization;
        public decimal TurnoverSale { get; set; }
        public decimal TurnoverRefund { get; set; }
        public decimal TurnoverCancellation { get; set; }
        public decimal TurnoverTotal => TurnoverSale - TurnoverRefund - TurnoverCancellation;
        /// <summary>
        /// Sum of the two computed totals, for example 70 + 450 = 520.
        /// </summary>
        public decimal CashBalanceTotal => AdvanceTotal + TurnoverTotal;

        public List<PaymentTypeInfo> PaymentTypesAmount { get; set; }
        public decimal PaymentTypesAmountTotal { get; set; }
        public List<PaymentTypeInfo> AdvancedPaymentTypes { get; set; }
        public decimal AdvancedPaymentTypesTotal { get; set; }
        public List<PaymentTypeInfo> CashBalance { get; set; }

        public decimal TotalPaymentTypesAmount { get; set; }
        public bool HasAdvance { get; set; }
    }
}
