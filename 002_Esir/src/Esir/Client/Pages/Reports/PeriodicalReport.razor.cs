/*
 * Shows a detailed invoice report for a date range. The shared date header raises show and print
 * events: ShowReport loads the report through the API, and PrintReport sends the same range to be
 * printed. _IsLoading, _ShowReport and whether the report field is null decide between the spinner
 * and the Report component. Each handler rerenders once at its first await through the
 * EventCallback and again at its end through InvokeAsync.
 */
using Esir.Api.Invoice;
using Esir.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Esir.Client.Pages.Reports
{
    [Authorize]
    [Route("/PeriodicalReport")]
    public class PeriodicalReport : ComponentBase
    {
        [Inject] ISnackbar Alert { get; set; } = default!;
        [Inject] IEsirApiCalls ApiCalls { get; set; } = default!;

        public DateTime? Date { get; set; } = DateTime.Now;

        //filteri
        PeriodicDate _PeriodicDate = new PeriodicDate() {DateFrom = DateTime.Now, DateTo = DateTime.Now };
        private EsirInvoiceFilters _EsirInvoiceFilters = new EsirInvoiceFilters();
        private EsirInvoiceDetailedReport? _EsirInvoiceDetaildDailyReport { get; set; }
        private bool _ShowReport { get; set; }
        private bool _IsLoading = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(3, "Periodični Izveštaj ");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(4);
            builder.AddAttribute(5, "DividerType", DividerType.FullWidth);
            builder.CloseComponent();

            builder.OpenComponent<HeaderReport>(6);
            builder.AddAttribute(7, "OnShowEvent", EventCallback.Factory.Create(this, ShowReport));
            builder.AddAttribute(8, "OnPrintReportEvent", EventCallback.Factory.Create(this, PrintReport));
            builder.AddAttribute(9, "ShowReport", _ShowReport);
            builder.AddAttribute(10, "PeriodicDate", _PeriodicDate);
            builder.CloseComponent();

            // && binds tighter than ||, so the spinner shows while either call runs, or when
            // showing is on but no report has loaded.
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

        /// <summary>
        /// async void because EventCallback.Factory.Create takes a plain Action here; the caller
        /// observes no exception, so a failed API call is shown here.
        /// </summary>
        private async void PrintReport()
        {
            _IsLoading = true;
            // Hides the report during printing while _IsLoading keeps the spinner up.
            _ShowReport = false;

            try
            {
                await ApiCalls.PrintPeriodicReport(_PeriodicDate);
            }
            catch (Exception ex)
            {
                Alert.Add(ex.Message, Severity.Error);
            }
            // Set back whether or not printing threw, so a previously loaded report reappears
            // afterward.
            _ShowReport = true;
            _IsLoading = false;

            await InvokeAsync(StateHasChanged);
        }

        private async void ShowReport()
        {
            // Cleared first so a failed load leaves no report from an earlier range on screen.
            _EsirInvoiceDetaildDailyReport = null;
            _IsLoading = true;

            try
            {
                _EsirInvoiceDetaildDailyReport = await ApiCalls.GetDailyDetailedReport(CreateDetailedDailyReportRequest(_PeriodicDate));

                // Reached only after the report arrives, so a failed call never turns showing on.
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
        /// Copies both ends of the range into the request; the daily page sends the same request
        /// type with one day as both ends.
        /// </summary>
        private DetailedReportRequest CreateDetailedDailyReportRequest(PeriodicDate periodicDate)
        {
            return new DetailedReportRequest
            {
                DateFrom = periodicDate.DateFrom,
                DateTo = periodicDate.DateTo,
            };
        }
    }
}
