namespace Esir.Api.Invoice;

/// <summary>
/// A period from one date to another.
/// </summary>
public class PeriodicDate
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
