/*
 * Holds a tax category with its rates, plus an IsExpanded flag for expanding the category in a
 * view.
 */
namespace Esir.Api.Sdc
{
    public class TaxCategory
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public TaxCategoryType CategoryType { get; set; }
        public TaxRate[] TaxRates { get; set; }
        public int OrderId { get; set; }
        public bool IsExpanded { get; set; }
    }
}
