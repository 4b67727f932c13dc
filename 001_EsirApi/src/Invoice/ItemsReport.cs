/*
 * Holds the date range for an items report.
 */
using System;

namespace Esir.Api.Invoice
{
    public class ItemsReport
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
