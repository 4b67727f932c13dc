/*
 * Carries a DateFrom and DateTo pair as plain data.
 */
namespace Esir.Api;

public class PrintPeriodicReport
{
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
}
