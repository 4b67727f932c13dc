/*
 * Builds detailed invoice reports for a single day, a period, a cashier, or a detailed report
 * request, each returned as an EsirInvoiceDetailedReport.
 */
using Esir.Api;
using Esir.Api.Invoice;
using System;
using System.Threading.Tasks;

namespace Esir.Core
{
    public interface IReportService
    {
        Task<EsirInvoiceDetailedReport> GetDailyReport(DateTime date);
        Task<EsirInvoiceDetailedReport> GetPeriodicalReport(PeriodicDate periodicDate);
        Task<EsirInvoiceDetailedReport> GetCashierReport(CashierReportParameters cashierFilter);
        Task<EsirInvoiceDetailedReport> GetDetailedReport(DetailedReportRequest detailedDailyReportRequest);
    }
}
