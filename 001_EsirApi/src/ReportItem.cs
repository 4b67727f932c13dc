using Esir.Api.Sdc;

namespace Esir.Api;

/// <summary>
/// One sold item line of the items report.
/// </summary>
public class ReportItem
{
    public string? Name { get; set; }
    public string? Code { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Quantity { get; set; }
    public decimal TotalAmount { get; set; }
    public TransactionType TransactionType { get; set; }
}
