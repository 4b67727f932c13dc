namespace Esir.Api;

/// <summary>
/// Holds the json body error that we sometimes may be getting back from EsirEndpoint such as '429 - Too many requests'
/// </summary>
public class EsirErrorResponse
{
    /// <summary>
    /// Any of these may be absent from the error body, so all are nullable.
    /// </summary>
    public string? Message { get; set; }
    public string[]? Details { get; set; }
    public string? Code { get; set; }
}
