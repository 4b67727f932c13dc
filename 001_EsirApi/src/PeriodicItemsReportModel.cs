/*
 * Groups a list of ReportItem entries with a decimal Total.
 */
using System.Collections.Generic;
using Esir.Api.Sdc;

namespace Esir.Api
{
    public class PeriodicItemsReportModel
    {
        public List<ReportItem>? Items { get; set; }
        public decimal Total { get; set; }
    }

}
