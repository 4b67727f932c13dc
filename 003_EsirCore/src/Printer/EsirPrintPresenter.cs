/*
 * Fills an EsirReportPrint from either a detailed report or a report view. Each constructor calls
 * the matching Init overload, and the result is read through Data. Both overloads choose the title
 * the same way: a cashier report when a cashier is named, otherwise a periodic report when an end
 * date exists, otherwise a daily report. The two overloads then copy different sets of totals.
 */
using Esir.Api.Invoice;
using Esir.Api.Print;
using System;
using System.Linq;

namespace Esir.Core.Printer
{
    internal class EsirPrintPresenter
    {
        /// <summary>
        /// Data returns this same object. Each Init replaces it with a fresh EsirReportPrint.
        /// </summary>
        public EsirReportPrint _EsirReport { get; set; }
        private readonly string DAILY_REPORT_TITLE = "Dnevni izveštaj za dan ";
        private readonly string PERIODIC_REPORT_TITLE = "Periodični izveštaj od ";
        private readonly string CASHIER_REPORT_TITLE = "Izveštaj kasira: ";

        public EsirReportPrint Data
        {
            get
            {
                return _EsirReport;
            }
        }

        public EsirPrintPresenter(Api.Invoice.EsirInvoiceReportView esirInvoiceReport)
        {
            Init(esirInvoiceReport);
        }

        public EsirPrintPresenter(EsirInvoiceDetailedReport esirInvoiceReport)
        {
            Init(esirInvoiceReport);
        }

        /// <summary>
        /// The title is picked in this order: a named cashier first, then a set DateTo for a
        /// periodic report, then a daily report from DateFrom alone. Dates print as "dd.MM.yyyy.".
        /// </summary>
        private void Init(Api.Invoice.EsirInvoiceDetailedReport esirInvoiceReport)
        {
            _EsirReport = new EsirReportPrint();
            if (!String.IsNullOrEmpty(esirInvoiceReport.Cashier))
            {
                // The cashier branch reads DateTo.Value, so DateTo must be set here. If it is
                // null, an InvalidOperationException is thrown.
                _EsirReport.EsirReportTitle = $"{CASHIER_REPORT_TITLE}{esirInvoiceReport.Cashier} za period: {esirInvoiceReport.DateFrom.ToString("dd.MM.yyyy.")} do {esirInvoiceReport.DateTo.Value.ToString("dd.MM.yyyy.")}";
            }
            else if (esirInvoiceReport.DateTo != null)
            {
                _EsirReport.EsirReportTitle = string.Format($"{PERIODIC_REPORT_TITLE}{esirInvoiceReport.DateFrom.ToString("dd.MM.yyyy.")} do {esirInvoiceReport.DateTo.Value.ToString("dd.MM.yyyy.")}");
            }
            else
            {
                _EsirReport.EsirReportTitle = string.Format($"{DAILY_REPORT_TITLE}{esirInvoiceReport.DateFrom.ToString("dd.MM.yyyy.")}");
            }

            // The copy order does not matter, because each line sets a separate field on the new
            // print object.
            _EsirReport.PaymentTypesAmount = esirInvoiceReport.PaymentTypesAmount;
            _EsirReport.AdvancedPaymentTypes = esirInvoiceReport.AdvancedPaymentTypes;
            _EsirReport.InovicesTaxes = esirInvoiceReport.InovicesTaxes;
            _EsirReport.Tin = esirInvoiceReport.Tin;
            _EsirReport.Address = esirInvoiceReport.Address;
            _EsirReport.City = esirInvoiceReport.City;
            _EsirReport.OrganizationName = esirInvoiceReport.OrganizationName;
            _EsirReport.AdvanceSale = esirInvoiceReport.AdvanceSale;
            _EsirReport.AdvanceRefund = esirInvoiceReport.AdvanceRefund;
            _EsirReport.AdvanceRealization = esirInvoiceReport.AdvanceRealization;
            _EsirReport.TurnoverSale = esirInvoiceReport.TurnoverSale;
            _EsirReport.TurnoverRefund = esirInvoiceReport.TurnoverRefund;
            _EsirReport.TurnoverCancellation = esirInvoiceReport.TurnoverCancellation;
            _EsirReport.TotalTaxAmount = esirInvoiceReport.TotalTaxAmount;
            _EsirReport.CashBalance = esirInvoiceReport.CashBalance;
            _EsirReport.AdvancedPaymentTypesTotal = esirInvoiceReport.AdvancedPaymentTypesTotal;
            _EsirReport.PaymentTypesAmountTotal = esirInvoiceReport.PaymentTypesAmountTotal;
            _EsirReport.TotalPaymentTypesAmount = esirInvoiceReport.TotalPaymentTypesAmount;
            // The advance section is shown only when AdvancedPaymentTypes has an entry. A null
            // collection throws here.
            _EsirReport.HasAdvance = esirInvoiceReport.AdvancedPaymentTypes.Any();
        }

        /// <summary>
        /// Applies the same title rule to a report view. PeriodicDate stands in for the end-date
        /// check, and this overload copies a smaller set of totals than the detailed one.
        /// </summary>
        private void Init(EsirInvoiceReportView esirInvoiceReport)
        {
            _EsirReport = new EsirReportPrint();
            if (!string.IsNullOrEmpty(esirInvoiceReport.Cashier))
            {
                // The cashier branch dereferences PeriodicDate and both of its dates. A named
                // cashier therefore needs PeriodicDate with DateFrom and DateTo set.
                _EsirReport.EsirReportTitle = $"{CASHIER_REPORT_TITLE}{esirInvoiceReport.Cashier} za period: {esirInvoiceReport.PeriodicDate.DateFrom.Value.ToString("dd.MM.yyyy.")} do {esirInvoiceReport.PeriodicDate.DateTo.Value.ToString("dd.MM.yyyy.")}";
            }
            else if (esirInvoiceReport.PeriodicDate != null)
            {
                _EsirReport.EsirReportTitle = string.Format($"{PERIODIC_REPORT_TITLE}{esirInvoiceReport.PeriodicDate.DateFrom.Value.ToString("dd.MM.yyyy.")} do {esirInvoiceReport.PeriodicDate.DateTo.Value.ToString("dd.MM.yyyy.")}");
            }
            else
            {
                // DateDailyReport is inserted exactly as given, with no date formatting applied.
                _EsirReport.EsirReportTitle = string.Format($"{DAILY_REPORT_TITLE}{esirInvoiceReport.DateDailyReport}");
            }

            // This overload sets PaymentTypesTotalAmount, TotalAmount and Refund, which the
            // detailed overload does not set. The advance and turnover fields keep their defaults.
            _EsirReport.PaymentTypesTotalAmount = esirInvoiceReport.PaymentTypesTotalAmount;
            _EsirReport.InovicesTaxes = esirInvoiceReport.InovicesTaxes;
            _EsirReport.Tin = esirInvoiceReport.Tin;
            _EsirReport.Address = esirInvoiceReport.Address;
            _EsirReport.City = esirInvoiceReport.City;
            _EsirReport.TotalAmount = esirInvoiceReport.TotalAmount;
            _EsirReport.Refund = esirInvoiceReport.Refund;
            _EsirReport.TotalTaxAmount = esirInvoiceReport.TotalTaxAmount;
            _EsirReport.OrganizationName = esirInvoiceReport.OrganizationName;
        }
    }
}
