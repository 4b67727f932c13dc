/*
 * Declares small models for user filtering and printer selection, and two sets of tax-rate models.
 * The nested form links a group to its categories and their rates through arrays. The flat form in
 * Taxes.Models repeats the serial number, group and category on each rate row.
 */
using Esir.Api.Taxes;
using Esir.Api.Taxes.Models;
using System;

namespace Esir.Api
{
    public class UserFilters
    {
        public string Username { get; set; }
        public bool Active { get; set; }
    }

    public class PrinterInfo
    {
        public string Name { get; set; }
    }

    namespace Taxes
    {
        /// <summary>
        /// Tax category with its rates. OrderId is carried for ordering but nothing here sorts by
        /// it.
        /// </summary>
        public class EsirTaxCategory
        {
            public int CategoryId { get; set; }
            public string Name { get; set; }
            public EsirTaxCategoryType Type { get; set; }
            public EsirTaxRate[] TaxRates { get; set; }
            public int OrderId { get; set; }
        }

        public class EsirTaxRate
        {
            public int RateId { get; set; }
            public decimal Rate { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Set of categories that applies from ValidFrom.
        /// </summary>
        public class EsirTaxRateGroup
        {
            public DateTime ValidFrom { get; set; }
            public int GroupId { get; set; }
            public EsirTaxCategory[] TaxCategories { get; set; }
        }
    }

    namespace Taxes.Models
    {
        /// <summary>
        /// Group header keyed by SerialNumber and GroupId, with no categories attached.
        /// </summary>
        public class TaxRateGroup
        {
            public string SerialNumber { get; set; }
            public int GroupId { get; set; }
            public DateTime ValidFrom { get; set; }
        }

        /// <summary>
        /// One rate as a flat row. SerialNumber, GroupId and CategoryId tie it back to its group
        /// and category.
        /// </summary>
        public class TaxRateGroupCategoryRate
        {
            public string SerialNumber { get; set; }
            public int GroupId { get; set; }
            public int CategoryId { get; set; }
            public int RateId { get; set; }
            public string Label { get; set; }
            public decimal Rate { get; set; }
        }
    }
}
