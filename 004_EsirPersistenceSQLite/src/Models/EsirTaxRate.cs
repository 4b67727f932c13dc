namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// One rate of a stored tax category, linked through TaxCategoryId.
/// </summary>
public class EsirTaxRate
{
    public int Id { get; set; }

    public int TaxCategoryId { get; set; }

    public int RateId { get; set; }

    public string? Label { get; set; }

    public decimal Rate { get; set; }
}
