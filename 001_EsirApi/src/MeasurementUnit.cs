/*
 * Pairs an optional measurement unit Code with its text Description.
 */
namespace Esir.Api;

public class MeasurementUnit
{
    public string? Code { get; set; }
    public string? Description { get; set; }
}
