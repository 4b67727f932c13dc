namespace Esir.Api;

/// <summary>
/// Period of the sale overview, and whether advance invoices are included.
/// </summary>
public class EsirSaleOverviewRequest
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public bool IncludeAdvance { get; set; }
}
