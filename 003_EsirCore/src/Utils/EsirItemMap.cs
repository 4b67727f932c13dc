using CsvHelper.Configuration;
using Esir.Api;
using System;
using System.Text;

namespace Esir.Core.Utils
{
    public class EsirItemMap : ClassMap<EsirItem>
    {
        public EsirItemMap()
        {
            Map(x => x.Gtin);
            Map(x => x.Name);
            Map(x => x.UnitPrice);
            Map(x => x.Code);
            Map(x => x.MeasurementUnit);
            // ExternalId is never read from the file.
            Map(m => m.ExternalId).Ignore();
            // A "Labels" value such as "A|B" becomes ["A", "B"]; an empty one becomes no labels.
            Map(m => m.Labels).Convert(row => 
            row.Row.GetField("Labels")
            .Split("|", StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
