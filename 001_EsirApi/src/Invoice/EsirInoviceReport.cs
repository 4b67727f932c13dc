/*
 * Holds one invoice's header, amount and tax data for reports. Each instance carries a single tax
 * rate, label and amount, so an invoice with several tax rates needs one instance per rate.
 * InvoiceType and TransactionType are nullable, so a report can hold rows where either is unknown.
 */
using Esir.Api.Sdc;
using System;

namespace Esir.Api.Invoice
{
    public class EsirInoviceReport
    {
        public int InvoiceId { get; set; }
        public DateTime DateTimeOfIssue { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxAmount { get; set; }
        public string TaxLabel { get; set; }
        public string TaxCategoryName { get; set; }
        public decimal AdvancedPaymentAmount { get; set; }
        public decimal AdvancedPaymentTaxAmount { get; set; }
        public InvoiceType? InvoiceType { get; set; }
        public TransactionType? TransactionType { get; set; }
        public string Tin { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string OrganizationName { get; set; }
        public string ReferentDocumentNumber { get; set; }
        public int TotalCounter { get; set; }
        public string RequestedBy { get; set; }
        public string SignedBy { get; set; }
        /// <summary>
        /// Uses the same RequestedBy-SignedBy-TotalCounter pattern as the print model, for example
        /// "R1-S1-12".
        /// </summary>
        public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
        public string BuyerId { get; set; }
    }
}
