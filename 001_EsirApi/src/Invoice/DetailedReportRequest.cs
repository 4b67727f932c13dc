namespace Esir.Api.Invoice;

/// <summary>
/// Period and, optionally, cashier of the detailed report.
/// </summary>
public class DetailedReportRequest
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string? Cashier { get; set; }
}
