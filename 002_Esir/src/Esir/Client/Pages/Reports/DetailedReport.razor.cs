/*
 * Code-behind for an authorized page that fetches and shows a detailed report for a chosen date
 * range. The date pickers write into detailedDailyReportRequest, ShowReport sends it to the API,
 * and the loading and report flags decide whether the spinner or the report tables are drawn.
 */
using System;
using Esir.Api.Invoice;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;

namespace Esir.Client.Pages.Reports
{
    public partial class DetailedReport
    {
        [Inject]
        private ISnackbar Alert { get; set; }

        [Inject]
        private IEsirApiCalls ApiCalls { get; set; }

        public DateTime? Date { get; set; } = DateTime.Now;

        private EsirInvoiceFilters _EsirInvoiceFilters = new EsirInvoiceFilters();
        private EsirInvoiceDetailedReport? _EsirInvoiceDetaildDailyReport { get; set; }

        /// <summary>
        /// Both bounds start at the current moment. The show button stays disabled while either
        /// bound is null.
        /// </summary>
        private DetailedReportRequest detailedDailyReportRequest = new DetailedReportRequest
        {
            DateFrom = DateTime.Now,
            DateTo = DateTime.Now
        };
        private bool _ShowReport { get; set; }

        public decimal TotalTaxRateAmount { get; set; }
        public decimal TotalAmount { get; set; }

        private async void PrintReport()
        {
            // Prints for Date, not for the picker range in detailedDailyReportRequest.
            await ApiCalls.PrintDailyReport(Date.Value);
        }

        private async void ShowReport()
        {
            // Clearing the old report while _IsLoading is true makes the next render show the
            // spinner instead of stale tables.
            _EsirInvoiceDetaildDailyReport = null;
            _IsLoading = true;
            try
            {
                _EsirInvoiceDetaildDailyReport = await ApiCalls.GetDailyDetailedReport(detailedDailyReportRequest);
                _ShowReport = true;
            }
            catch (Exception ex)
            {
                _ShowReport = false;
                Alert.Add(ex.Message, Severity.Error);
            }
            _IsLoading = false;
            // Because the handler is async void, the framework's automatic render runs at the
            // first await. This explicit render is what shows the final result or the error state.
            await InvokeAsync(StateHasChanged);
        }

        private bool _IsLoading = false;
    }
}
