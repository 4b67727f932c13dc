/*
 * Holds a single tax rate and its label.
 */
namespace Esir.Api.Sdc
{
    public class TaxRate
    {
        public decimal Rate { get; set; }
        public string Label { get; set; }
    }
}
