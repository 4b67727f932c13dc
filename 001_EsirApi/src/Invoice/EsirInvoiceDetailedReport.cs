/*
 * Holds the totals for a detailed report over the DateFrom to DateTo period. The advance, turnover
 * and cash-balance totals are computed from the settable amounts each time they are read. None of
 * the lists is initialized, so each is null until a caller assigns it.
 */
using System;
using System.Collections.Generic;

namespace Esir.Api.Invoice
{
    public class EsirInvoiceDetailedReport
    {
        public EsirInvoiceDetailedReport()
        {
        }

        public string OrganizationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Tin { get; set; }



        public decimal AdvanceSale { get; set; }
        public decimal AdvanceRefund { get; set; }
        public decimal AdvanceRealization { get; set; }


        /// <summary>
        /// With sale 100, refund 30 and realization 20, AdvanceRefundReal is 10 and this gives 100
        /// - 20 - 10 = 70. Because AdvanceRefundReal already subtracts the realization, the result
        /// always equals AdvanceSale minus AdvanceRefund.
        /// </summary>
        public decimal AdvanceTotal => AdvanceSale - AdvanceRealization - AdvanceRefundReal;
        /// <summary>
        /// Starts from the summed advance payment amounts instead of AdvanceSale. With 100 and a
        /// real refund of 10 this gives 90.
        /// </summary>
        public decimal AdvanceTotalWithCorrection => AdvancedPaymentTypesTotal - AdvanceRefundReal;
        public decimal AdvanceRefundReal => AdvanceRefund - AdvanceRealization;

        public decimal TurnoverSale { get; set; }
        public decimal TurnoverRefund { get; set; }
        public decimal TurnoverCancellation { get; set; }
        /// <summary>
        /// With sales 500, refunds 40 and cancellations 10 this gives 450.
        /// </summary>
        public decimal TurnoverTotal => TurnoverSale - TurnoverRefund - TurnoverCancellation;

        public List<PaymentTypeInfo> AdvancedPaymentTypes { get; set; }
        public decimal AdvancedPaymentTypesTotal { get; set; }


        public List<PaymentTypeInfo> PaymentTypesAmount { get; set; }
        public decimal PaymentTypesAmountTotal { get; set; }
        /// <summary>
        /// Sums the two computed totals and does not read the CashBalance list below. In the
        /// examples above it gives 70 + 450 = 520.
        /// </summary>
        public decimal CashBalanceTotal => AdvanceTotal + TurnoverTotal;
        public List<PaymentTypeInfo> CashBalance { get; set; }

        /// <summary>
        /// Adds the regular and advance payment totals, for example 450 + 100 = 550.
        /// </summary>
        public decimal TotalPaymentTypesAmount => PaymentTypesAmountTotal + AdvancedPaymentTypesTotal;

        public List<TaxRateDTO> InovicesTaxes { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public string Cashier { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime? DateTo { get; set; }

    }

}
