namespace Esir.Api.Sdc;

/// <summary>
/// How a tax category computes its tax. Esir.Api.Taxes.EsirTaxCategoryType is this same enum.
/// </summary>
public enum TaxCategoryType
{
    TaxOnNet = 0,
    TaxOnTotal = 1,
    AmountPerQuantity = 2
}
