/*
 * Pairs an optional invoice number string with a non-nullable Date value.
 */
using System;

namespace Esir.Api
{
    public class LastAdvanceInvoice
    { 
        public string? InvoiceNumber { get; set; }
        public DateTime Date { get; set; }
    }
}
