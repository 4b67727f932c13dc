namespace Esir.Api.Invoice;

/// <summary>
/// Period and cashier of the cashier report.
/// </summary>
public class CashierReportParameters
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string? CashierName { get; set; }
}
