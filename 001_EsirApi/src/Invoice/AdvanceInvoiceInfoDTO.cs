/*
 * Groups the item lines, payments and total for an advance invoice. Neither list is initialized
 * here.
 */
using Esir.Api.Sdc;
using System.Collections.Generic;

namespace Esir.Api.Invoice
{
    public class AdvanceInvoiceInfoDTO
    {
        public List<EsirItemGrid> Items { get; set; }
        public List<SignInvoicePayment> Payments { get; set; }
        public decimal Total { get; set; }
    }
}
