/*
 * Carries a single DateFrom value as its only request field.
 */
namespace Esir.Api;

public class PrintDailyReport
{
    public DateTime DateFrom { get; set; }
}
