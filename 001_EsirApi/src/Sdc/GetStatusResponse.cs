namespace Esir.Api.Sdc;

/// <summary>
/// The signing device's answer to a status request.
/// </summary>
public class GetStatusResponse
{
    public bool IsPinRequired { get; set; }
    public string? LastInvoiceNumber { get; set; }
    public string? Uid { get; set; }
    public TaxRateGroup? CurrentTaxRates { get; set; }
    public TaxRateGroup[]? AllTaxRates { get; set; }
}
