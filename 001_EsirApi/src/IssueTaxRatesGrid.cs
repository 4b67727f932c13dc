/*
 * Describes one tax row: label, category name, optional category type, rate and tax amount.
 */
namespace Esir.Api;

public class IssueTaxRatesGrid
{
    public int Id { get; set; }
    public string? TaxLabel { get; set; }
    public string? TaxCategoryName { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public int? TaxCategoryType { get; set; }
}
