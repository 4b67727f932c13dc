namespace Esir.Api;

/// <summary>
/// An item of the catalogue, with the tax labels it is sold under.
/// </summary>
public class EsirItem
{
    public int Id { get; set; }
    public string? Gtin { get; set; }
    public string? Name { get; set; }
    public string? Code { get; set; }
    public string? MeasurementUnit { get; set; }
    public string? ExternalId { get; set; }
    public decimal UnitPrice { get; set; }
    public string[]? Labels { get; set; }
}
