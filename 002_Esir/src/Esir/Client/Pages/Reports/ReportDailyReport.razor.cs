/*
 * Shows and prints the detailed invoice report for a single day. It reuses the range header, but
 * this component's own code reads only DateFrom of _Date. ShowReport turns that date into a
 * request whose start and end are the same day, and PrintReport passes it alone to the daily print
 * call. As on the range pages, _IsLoading, _ShowReport and the report field choose between spinner
 * and Report, and each handler rerenders at its first await and again at its end.
 */
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Pages.Reports
{
    [Authorize]
    [Route("/DailyReport")]
    public class ReportDailyReport : ComponentBase
    {
        [Inject] ISnackbar Alert { get; set; } = default!;
        [Inject] IEsirApiCalls ApiCalls { get; set; } = default!;

        /// <summary>
        /// Only DateFrom is set; DateTo stays null and this component never reads it.
        /// </summary>
        PeriodicDate _Date = new PeriodicDate() { DateFrom = DateTime.Now };
        public DateTime? Date { get; set; } = DateTime.Now;

        private EsirInvoiceDetailedReport? _EsirInvoiceDetaildDailyReport { get; set; }
        private bool _ShowReport { get; set; }
        private bool _IsLoading = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(3, "Dnevni Izveštaj ");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(4);
            builder.AddAttribute(5, "DividerType", DividerType.FullWidth);
            builder.CloseComponent();

            builder.OpenComponent<HeaderReport>(6);
            builder.AddAttribute(7, "OnShowEvent", EventCallback.Factory.Create(this, ShowReport));
            builder.AddAttribute(8, "OnPrintReportEvent", EventCallback.Factory.Create(this, PrintReport));
            builder.AddAttribute(9, "ShowReport", _ShowReport);
            builder.AddAttribute(10, "PeriodicDate", _Date);
            builder.CloseComponent();

            // Read as (showing and not loaded) or loading, since && binds tighter than ||.
            if (_ShowReport && _EsirInvoiceDetaildDailyReport == null || _IsLoading)
            {
                builder.AddMarkupContent(11, "<div class=\"spinner\"></div>");
            }

            if (_ShowReport && _EsirInvoiceDetaildDailyReport != null)
            {
                builder.OpenComponent<Report>(12);
                builder.AddAttribute(13, "EsirInvoiceDetailedReport", _EsirInvoiceDetaildDailyReport);
                builder.CloseComponent();
            }
        }

        private async void PrintReport()
        {
            _IsLoading = true;
            _ShowReport = false;

            try
            {
                // If DateFrom is null, .Value throws InvalidOperationException inside the try, so
                // it appears as an error snackbar instead of escaping the async void method.
                await ApiCalls.PrintDailyReport(_Date.DateFrom.Value);
            }
            catch (Exception ex)
            {
                Alert.Add(ex.Message, Severity.Error);
            }
            // Set back regardless of outcome, so an earlier report shows again after printing.
            _ShowReport = true;
            _IsLoading = false;

            await InvokeAsync(StateHasChanged);
        }

        private async void ShowReport()
        {
            // Cleared before the call so a failure does not leave the previous day's report
            // visible.
            _EsirInvoiceDetaildDailyReport = null;
            _IsLoading = true;

            try
            {
                _EsirInvoiceDetaildDailyReport = await ApiCalls.GetDailyDetailedReport(CreateDetailedDailyReportRequest(_Date));

                _ShowReport = true;
            }
            catch (Exception ex)
            {
                _ShowReport = false;
                Alert.Add(ex.Message, Severity.Error);
            }
            _IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Both ends come from DateFrom, so whatever day DateFrom holds becomes both the start and
        /// the end of the requested range.
        /// </summary>
        private DetailedReportRequest CreateDetailedDailyReportRequest(PeriodicDate date)
        {
            return new DetailedReportRequest
            {
                DateFrom = date.DateFrom,
                DateTo = date.DateFrom,
            };
        }
    }
}
