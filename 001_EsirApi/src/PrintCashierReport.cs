/*
 * Date range plus optional cashier name, as plain request data.
 */
namespace Esir.Api;

public class PrintCashierReport
{
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
    public string? Cashier { get; set; }
}
