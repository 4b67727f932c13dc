/*
 * Renders a report page of sold items: a header with a period and an advance-sale checkbox, a
 * spinner while loading, and a paged table of sale rows. The show and export actions both build
 * the same request from the checkbox value and the period created in OnInitialized. Showing fills
 * the row list, and that list decides both whether the table renders and the header's ShowReport
 * flag. Exporting sends the returned bytes to a JavaScript downloadFile function as a timestamped
 * xlsx file. One shared column array drives both the table header and each row, so titles and
 * cells stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;

namespace Esir.Client.Pages.Reports;

[Authorize]
[Route("/SaleOverviewReport")]
public class SaleOverviewReport : ComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] IJSRuntime JsRunTIme { get; set; } = null!;
    [Inject] private IEsirApiCalls ApiCalls { get; set; } = default!;

    /// <summary>
    /// Pager info text; MudTablePager fills in the placeholders with the visible row range and the
    /// total count.
    /// </summary>
    private string _InfoFormat = "{first_item}-{last_item} od {all_items}";
    /// <summary>
    /// The table starts at 100 rows per page, which is one of these options.
    /// </summary>
    private int[] _PageSizeOptions = { 55, 100, 150 };

    /// <summary>
    /// Starts empty, so neither the table nor the header's ShowReport flag shows until a report is
    /// loaded; ShowReport replaces the whole list rather than adding to it.
    /// </summary>
    private List<EsirSaleOverview> _EsirSaleOverviewItems = new();
    private bool _IncludeAdvance = true;
    /// <summary>
    /// Null until OnInitialized runs; CreateSaleOverviewRequest dereferences it with the
    /// null-forgiving operator.
    /// </summary>
    private PeriodicDate? _PeriodicDate;
    private bool _ShowSpinner;

    /// <summary>
    /// A null Class means no Class attribute is emitted for that header or cell.
    /// </summary>
    private record SaleColumn(string Title, string? Class, Func<EsirSaleOverview, object?> Value);

    /// <summary>
    /// Array order is the column order for both header and rows. Dates use dd.MM.yyyy, and prices
    /// use N2 under the current culture, so 1234.5 shows as "1,234.50" under en-US.
    /// </summary>
    private static readonly SaleColumn[] _Columns =
    {
        new("Datum", null, x => x.Date.ToString("dd.MM.yyyy")),
        new("PIB", "text-center", x => x.BuyerID),
        new("Broj računa", "text-center", x => x.TotalCounter),
        new("PFR broj", "text-center", x => x.PFRNumber),
        new("REF broj", "text-center", x => x.REFNumber),
        new("Način plaćanja", "text-center", x => x.PaymentType),
        new("Eksterna šifra", "text-center", x => x.ExternalCode),
        new("Pozicija", "text-center", x => x.Position),
        new("Šifra artikla", "text-center", x => x.ItemCode),
        new("Eksterna šifra artikla", "text-center", x => x.ItemExternalCode),
        new("Naziv artikla", "text-center", x => x.ItemName),
        new("Količina", "text-center", x => x.ItemQuantity),
        new("Stopa pdv", "text-center", x => x.ItemTax),
        new("Jedinična cena", "text-right", x => x.ItemPrice.ToString("N2")),
        new("Vrednost", "text-right", x => x.ItemTotalPrice.ToString("N2"))
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    .spinner-position {\r\n        top: 200px;\r\n    }\r\n</style>\r\n\r\n");

        builder.OpenComponent<MudText>(1);
        builder.AddAttribute(2, "Typo", Typo.h6);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, "Export prodatih artikala ")));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(5);
        builder.AddAttribute(6, "DividerType", DividerType.FullWidth);
        builder.CloseComponent();

        builder.OpenComponent<HeaderReport>(7);
        builder.AddAttribute(8, "OnShowEvent", EventCallback.Factory.Create(this, new Action(ShowReport)));
        builder.AddAttribute(9, "OnPrintReportEvent", EventCallback.Factory.Create(this, new Action(ExportToExcel)));
        builder.AddAttribute(10, "ButtonReportName", "Eksport");
        builder.AddAttribute(11, "ShowReport", _EsirSaleOverviewItems.Any());
        builder.AddAttribute(12, "PeriodicDate", _PeriodicDate);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudCheckBox<bool>>(14);
            b.AddAttribute(15, "Class", "mb-2");
            b.AddAttribute(16, "Label", "Uključi avansnu prodaju");
            b.AddAttribute(17, "Value", _IncludeAdvance);
            // Only stores the new value; it is read the next time a request is built.
            b.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _IncludeAdvance = value));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        // True while ShowReport awaits the API call.
        if (_ShowSpinner)
        {
            builder.AddMarkupContent(19, "<div class=\"spinner spinner-position\"></div>");
        }

        if (_EsirSaleOverviewItems.Any())
        {
            builder.OpenComponent<MudDivider>(20);
            builder.AddAttribute(21, "DividerType", DividerType.FullWidth);
            builder.CloseComponent();

            builder.OpenComponent<MudTable<EsirSaleOverview>>(22);
            builder.AddAttribute(23, "Hover", true);
            builder.AddAttribute(24, "RowsPerPage", 100);
            builder.AddAttribute(25, "Items", _EsirSaleOverviewItems);
            builder.AddAttribute(26, "Dense", true);
            builder.AddAttribute(27, "HeaderContent", (RenderFragment)(b =>
            {
                foreach (var column in _Columns)
                {
                    b.OpenComponent<MudTh>(28);
                    if (column.Class is not null)
                    {
                        b.AddAttribute(29, "Class", column.Class);
                    }
                    b.AddAttribute(30, "ChildContent", (RenderFragment)(c => c.AddContent(31, column.Title)));
                    b.CloseComponent();
                }
            }));
            // Each cell's text comes from column.Value(item), and DataLabel repeats the column
            // title for MudBlazor's stacked small-screen layout.
            builder.AddAttribute(32, "RowTemplate", (RenderFragment<EsirSaleOverview>)(item => b =>
            {
                foreach (var column in _Columns)
                {
                    b.OpenComponent<MudTd>(33);
                    if (column.Class is not null)
                    {
                        b.AddAttribute(34, "Class", column.Class);
                    }
                    b.AddAttribute(35, "DataLabel", column.Title);
                    b.AddAttribute(36, "ChildContent", (RenderFragment)(c => c.AddContent(37, column.Value(item))));
                    b.CloseComponent();
                }
            }));
            builder.AddAttribute(38, "PagerContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudTablePager>(39);
                b.AddAttribute(40, "InfoFormat", _InfoFormat ?? "");
                b.AddAttribute(41, "PageSizeOptions", _PageSizeOptions);
                b.AddAttribute(42, "RowsPerPageString", "Broj artikala po stranici");
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Must not be called before OnInitialized, because the period would still be null.
    /// </summary>
    private EsirSaleOverviewRequest CreateSaleOverviewRequest()
    {
        return new EsirSaleOverviewRequest
        {
            IncludeAdvance = _IncludeAdvance,
            DateFrom = _PeriodicDate!.DateFrom,
            DateTo = _PeriodicDate.DateTo
        };
    }

    /// <summary>
    /// A null result shows an error snackbar. Otherwise the bytes are base64-encoded and passed
    /// with a filename built from local time in yyyyMMddHHmmss format.
    /// </summary>
    private async void ExportToExcel()
    {
        var res = await ApiCalls.ExportSaleOverviewToExcel(CreateSaleOverviewRequest());
        if (res is null)
        {
            Snackbar.Add("Greška prilikom kreiranja eksporta prodaje", Severity.Error);
        }
        else
        {
            //Create xlsx file
            await JsRunTIme.InvokeVoidAsync(
                "downloadFile",
                $"Export_{DateTime.Now:yyyyMMddHHmmss}.xlsx",
                Convert.ToBase64String(res));
        }

        // The callback wraps a synchronous Action, so the automatic render happens when the method
        // first awaits. This call renders the final state after the work completes.
        StateHasChanged();
    }

    private async void ShowReport()
    {
        _ShowSpinner = true;
        // Clearing the list before the await makes the first render show only the spinner, with no
        // old table.
        _EsirSaleOverviewItems = new List<EsirSaleOverview>();
        _EsirSaleOverviewItems = await ApiCalls.GetEsirSaleOverview(CreateSaleOverviewRequest());
        _ShowSpinner = false;
        // Needed for the same reason as in ExportToExcel: the automatic render ran before the data
        // arrived.
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Both ends are set to the current moment, so the default period is today.
        _PeriodicDate = new PeriodicDate
        {
            DateFrom = DateTime.Now,
            DateTo = DateTime.Now
        };
    }
}
