/*
 * Turns grid rows into the invoice item array sent to the API, copying each field and computing
 * each line total. A null list gives null and an empty list gives an empty array.
 */
using Esir.Api;

namespace Esir.Client.Utils
{
    public static class Mapper
    {
        public static InvoiceItem[]? Map(List<EsirItemGrid>? esirItemGrids)
        {
            if (esirItemGrids == null)
            {
                return null;
            }
            var items = new List<InvoiceItem>();
            foreach (var esirItemGrid in esirItemGrids)
            {
                // TotalAmount is Quantity times UnitPrice rounded to two decimals with halves away
                // from zero, e.g. 3 × 1.337 = 4.011 becomes 4.01. Labels is copied into a new
                // array.
                items.Add(new InvoiceItem
                {
                    Code = esirItemGrid.Code,
                    Gtin = esirItemGrid.Gtin,
                    MeasurementUnit = esirItemGrid.MeasurementUnit,
                    Name = esirItemGrid.Name,
                    Quantity = esirItemGrid.Quantity,
                    TotalAmount = Math.Round(esirItemGrid.Quantity * esirItemGrid.UnitPrice, 2, MidpointRounding.AwayFromZero),
                    UnitPrice = esirItemGrid.UnitPrice,
                    Labels = esirItemGrid.Labels.ToArray()
                });
            }
            return items.ToArray();
        }
    }
}
