/*
 * Renders a page listing the items sold over a date range. It shows a title, a shared date-range
 * header whose show and print events call back into this component, and, once loaded, a sortable,
 * paged MudTable of report items with a grand total below. ShowReport fetches the report for
 * _PeriodicDate through the API. The render tree then shows nothing, a spinner or the table,
 * depending on _ShowReport and whether _periodicItemsReport is null. BuildRenderTree hands
 * BuildTableHeader, BuildTableRow and BuildTablePager to the table as fragments, which the table
 * runs when it renders, invoking the row fragment once per item.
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
    [Route("/ItemsReport")]
    public class PeriodicItemsReport : ComponentBase
    {
        [Inject] ISnackbar Alert { get; set; } = default!;
        [Inject] IEsirApiCalls ApiCalls { get; set; } = default!;

        /// <summary>
        /// Page sizes the pager offers; the table's starting RowsPerPage of 100 is one of them.
        /// </summary>
        int[] pageSizeOptions = { 55, 100, 150 };
        /// <summary>
        /// The pager replaces the braced placeholders with the current page's first and last row
        /// index and the item count, so the second page of 250 items at 100 rows per page reads
        /// 101-200 od 250.
        /// </summary>
        string infoFormat = "{first_item}-{last_item} od {all_items}" ;
        //filters
        private PeriodicDate _PeriodicDate { get; set; } = new PeriodicDate
        {
            DateFrom = DateTime.Now,
            DateTo = DateTime.Now
        };
        /// <summary>
        /// Null before the first load and while a load is in flight; BuildRenderTree treats null
        /// with _ShowReport set as the loading state.
        /// </summary>
        private PeriodicItemsReportModel? _periodicItemsReport { get; set; }
        /// <summary>
        /// True only when both dates were set on the last show request and that request did not
        /// throw; it gates both the spinner and the table.
        /// </summary>
        private bool _ShowReport { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// each nested fragment writes into its own builder, so its numbers only need to stay
        /// stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(3, "Izveštaj prodatih artikala");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(4);
            builder.AddAttribute(5, "DividerType", DividerType.FullWidth);
            builder.CloseComponent();

            builder.OpenComponent<HeaderReport>(6);
            // ShowReport and PrintReport are async void, so they bind as plain Actions; when one
            // returns at its first await, the EventCallback rerenders this component, which is
            // when the spinner appears.
            builder.AddAttribute(7, "OnShowEvent", EventCallback.Factory.Create(this, ShowReport));
            builder.AddAttribute(8, "OnPrintReportEvent", EventCallback.Factory.Create(this, PrintReport));
            builder.AddAttribute(9, "ShowReport", _ShowReport);
            builder.AddAttribute(10, "PeriodicDate", _PeriodicDate);
            builder.CloseComponent();

            // The report was requested but has not arrived, because ShowReport nulls the field
            // before awaiting the API.
            if (_ShowReport && _periodicItemsReport == null)
            {
                builder.AddMarkupContent(11, "<div class=\"spinner\"></div>");
            }

            if (_ShowReport && _periodicItemsReport != null)
            {
                // The total fragment below runs later, when MudText renders, so this local keeps
                // it bound to the non-null report checked here instead of rereading the field.
                PeriodicItemsReportModel report = _periodicItemsReport;

                builder.OpenComponent<MudDivider>(12);
                builder.AddAttribute(13, "DividerType", DividerType.FullWidth);
                builder.CloseComponent();

                builder.OpenComponent<MudTable<ReportItem>>(14);
                builder.AddAttribute(15, "Hover", true);
                // Starting page size, matching an entry in pageSizeOptions.
                builder.AddAttribute(16, "RowsPerPage", 100);
                builder.AddAttribute(17, "Style", "width:850px");
                builder.AddAttribute(18, "Items", report.Items);
                builder.AddAttribute(19, "Dense", true);
                builder.AddAttribute(20, "SortLabel", "Sort By");
                builder.AddAttribute(21, "HeaderContent", (RenderFragment)BuildTableHeader);
                // The table calls this once per ReportItem, producing a row fragment bound to that
                // item.
                builder.AddAttribute(22, "RowTemplate", (RenderFragment<ReportItem>)(item => row => BuildTableRow(row, item)));
                builder.AddAttribute(23, "PagerContent", (RenderFragment)BuildTablePager);
                builder.CloseComponent();

                builder.OpenComponent<MudText>(24);
                builder.AddAttribute(25, "Typo", Typo.h6);
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(total =>
                {
                    total.AddContent(27, "Ukupno: ");
                    // N2 gives two decimals with group separators in the current culture, so
                    // 1234.5 becomes 1,234.50 under an English culture.
                    total.AddContent(28, report.Total.ToString("N2"));
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Code, name and unit price carry MudTableSortLabel, so clicking them sorts by the given
        /// key; quantity and line total are plain text and cannot be sorted.
        /// </summary>
        private void BuildTableHeader(RenderTreeBuilder header)
        {
            header.OpenComponent<MudTh>(0);
            header.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<ReportItem>>(2);
                cell.AddAttribute(3, "SortBy", new Func<ReportItem, object>(x => x.Code));
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(5, "Šifra artikla")));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(6);
            header.AddAttribute(7, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<ReportItem>>(8);
                cell.AddAttribute(9, "SortBy", new Func<ReportItem, object>(x => x.Name));
                cell.AddAttribute(10, "ChildContent", (RenderFragment)(label => label.AddContent(11, "Ime artikla")));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(12);
            // Numeric columns are right-aligned here and in the matching row cells.
            header.AddAttribute(13, "Class", "text-right");
            header.AddAttribute(14, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<ReportItem>>(15);
                // A non-None initial direction makes this the column the table starts sorted by,
                // lowest price first.
                cell.AddAttribute(16, "InitialDirection", SortDirection.Ascending);
                cell.AddAttribute(17, "SortBy", new Func<ReportItem, object>(x => x.UnitPrice));
                cell.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, "Cena")));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(20);
            header.AddAttribute(21, "Class", "text-right");
            header.AddAttribute(22, "ChildContent", (RenderFragment)(cell => cell.AddContent(23, "Količina")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(24);
            header.AddAttribute(25, "Class", "text-right");
            header.AddAttribute(26, "ChildContent", (RenderFragment)(cell => cell.AddContent(27, "Ukupno")));
            header.CloseComponent();
        }

        /// <summary>
        /// Cell order and DataLabel text match the header columns; DataLabel is the caption
        /// MudBlazor shows beside a value when the table collapses into its small-screen layout.
        /// </summary>
        private void BuildTableRow(RenderTreeBuilder row, ReportItem item)
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "DataLabel", "Šifra artikla");
            row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, item.Code)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(4);
            row.AddAttribute(5, "DataLabel", "Ime artikla");
            row.AddAttribute(6, "ChildContent", (RenderFragment)(cell => cell.AddContent(7, item.Name)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(8);
            row.AddAttribute(9, "Class", "text-right");
            row.AddAttribute(10, "DataLabel", "Cena");
            // Price, quantity and total all use N2, so a quantity of 3 shows as 3.00.
            row.AddAttribute(11, "ChildContent", (RenderFragment)(cell => cell.AddContent(12, item.UnitPrice.ToString("N2"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(13);
            row.AddAttribute(14, "Class", "text-right");
            row.AddAttribute(15, "DataLabel", "Količina");
            row.AddAttribute(16, "ChildContent", (RenderFragment)(cell => cell.AddContent(17, item.Quantity.ToString("N2"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(18);
            row.AddAttribute(19, "Class", "text-right");
            row.AddAttribute(20, "DataLabel", "Ukupno");
            row.AddAttribute(21, "ChildContent", (RenderFragment)(cell => cell.AddContent(22, item.TotalAmount.ToString("N2"))));
            row.CloseComponent();
        }

        private void BuildTablePager(RenderTreeBuilder pager)
        {
            pager.OpenComponent<MudTablePager>(0);
            pager.AddAttribute(1, "InfoFormat", infoFormat ?? "");
            pager.AddAttribute(2, "PageSizeOptions", pageSizeOptions);
            pager.AddAttribute(3, "RowsPerPageString", "Broj artikala po stranici");
            pager.CloseComponent();
        }

        private async void PrintReport()
        {
        }

        /// <summary>
        /// Rerenders twice: once through the EventCallback at the await, showing the spinner, and
        /// once at the end with the table or without it.
        /// </summary>
        private async void ShowReport()
        {
            // If either date is missing, _ShowReport is false, so neither spinner nor table
            // renders, though the request below is still sent.
            _ShowReport =  _PeriodicDate.DateTo.HasValue && _PeriodicDate.DateFrom.HasValue;
            // Clearing the previous range's items makes the page show the spinner meanwhile.
            _periodicItemsReport = null;
            try
            {
                // The field stays null until this await completes, which keeps the spinner up.
                _periodicItemsReport = await ApiCalls.GetPeriodicItemsReport(_PeriodicDate);
            }
            catch (Exception ex)
            {
                // On failure the table area is hidden and the exception message appears as an
                // error snackbar; the report field stays null.
                _ShowReport = false;
                Alert.Add(ex.Message, Severity.Error);
            }
            // This continuation runs after the EventCallback's own rerender, so the final rerender
            // is requested explicitly through the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
    }
}
