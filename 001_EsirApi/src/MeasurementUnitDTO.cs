namespace Esir.Api;

/// <summary>
/// A stored measurement unit with its id.
/// </summary>
public class MeasurementUnitDTO
{
    public int Id { get; set; }
    public string? Code { get; set; }
    public string? Description { get; set; }
}
