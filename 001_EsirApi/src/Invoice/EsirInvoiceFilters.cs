/*
 * Holds the search criteria for an invoice query. Each field is nullable or a reference, so an
 * unset criterion can be left out of the query. ShowDefective defaults to false.
 */
using Esir.Api.Sdc;
using System;
using System.Collections.Generic;

namespace Esir.Api.Invoice
{
    public class EsirInvoiceFilters
    {
        public TransactionType? TransactionType { get; set; }
        public PaymentType? PaymentType { get; set; }
        /// <summary>
        /// Several invoice types can be chosen at once. The list is null until assigned.
        /// </summary>
        public List<InvoiceType?> InvoiceType { get; set; }
        public DateTime? SdcTimeFrom { get; set; }
        public DateTime? SdcTimeTo { get; set; }
        public string InvoiceNumber { get; set; }
        public string BuyerTin { get; set; }
        public string Cashier { get; set; }
        public bool ShowDefective { get; set; }
    }
}
