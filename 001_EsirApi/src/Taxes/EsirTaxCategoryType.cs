// EsirTaxCategory.Type and TaxCategory.CategoryType are assigned to each other, so they are one enum.
global using EsirTaxCategoryType = Esir.Api.Sdc.TaxCategoryType;
