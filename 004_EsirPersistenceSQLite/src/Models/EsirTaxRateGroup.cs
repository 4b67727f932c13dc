namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// One stored tax rate group; Id is a surrogate key, GroupId the device's number.
/// </summary>
public class EsirTaxRateGroup
{
    public int Id { get; set; }

    public int GroupId { get; set; }

    public DateTime ValidFrom { get; set; }

    public List<EsirTaxCategory> TaxCategories { get; set; } = new();
}
