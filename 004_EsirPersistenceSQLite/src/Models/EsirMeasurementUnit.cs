namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// A measurement unit; items refer to it by its Description text.
/// </summary>
public class EsirMeasurementUnit
{
    public int Id { get; set; }

    public string? Code { get; set; }

    public string? Description { get; set; }
}
