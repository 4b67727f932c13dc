/*
 * Holds the categories that apply from ValidFrom, with an IsExpanded view flag.
 */
using System;

namespace Esir.Api.Sdc
{
    public class TaxRateGroup
    {
        public DateTime ValidFrom { get; set; }
        public int GroupId { get; set; }
        public TaxCategory[] TaxCategories { get; set; }
        public bool IsExpanded { get; set; }
    }
}
