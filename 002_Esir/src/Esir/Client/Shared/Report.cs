using Esir.Api.Invoice;
using Esir.Client.Pages.Reports;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Esir.Client.Shared;

/// <summary>
/// The detailed report's tables, the same ones the detailed report page draws.
/// </summary>
public class Report : ComponentBase
{
    [Parameter]
    public EsirInvoiceDetailedReport EsirInvoiceDetailedReport { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        DetailedReport.BuildReport(builder, EsirInvoiceDetailedReport);
    }
}
