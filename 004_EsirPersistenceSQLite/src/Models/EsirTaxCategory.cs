using Esir.Api.Sdc;

namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// One category of a stored tax rate group, linked through TaxRateGroupId.
/// </summary>
public class EsirTaxCategory
{
    public int Id { get; set; }

    public int TaxRateGroupId { get; set; }

    public int CategoryId { get; set; }

    public string? Name { get; set; }

    public TaxCategoryType Type { get; set; }

    public int OrderId { get; set; }

    public List<EsirTaxRate> TaxRates { get; set; } = new();
}
