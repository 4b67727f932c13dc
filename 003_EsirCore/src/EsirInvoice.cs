/*
 * Holds one issued invoice as a plain data record: request identity, buyer and referent-document
 * fields, item, payment and tax arrays, the signing result and seller details. Two read-only
 * properties build display strings from the stored counters and signer codes on every read, so
 * those values must be set before the strings are read.
 */
using System;
using Esir.Api.Sdc;
namespace Esir.Core
{
    public class EsirInvoice
    {
        public int Id { get; set; }
        public string[] TextBefore { get; set; }

        public string[] TextAfter { get; set; }

        public string RequestId { get; set; }

        public string ExternalRequestId { get; set; }

        public string AcceptLanguages { get; set; }
        public DateTime? DateTimeOfIssue { get; set; }
        public InvoiceType InvoiceType { get; set; }

        public TransactionType TransactionType { get; set; }

        public EsirInvoicePayments[] Payment { get; set; }

        public string Cashier { get; set; }

        public string BuyerId { get; set; }

        public string BuyerCostCenterId { get; set; }

        public string EsirInvoiceNumber { get; set; }

        public string ReferentDocumentNumber { get; set; }

        public DateTime? ReferentDocumentDateTime { get; set; }

        public EsirInvoiceItem[] Items { get; set; }

        public string RequestedBy { get; set; }


        public string SignedBy { get; set; }

        public string SdcDateTime { get; set; }

        /// <summary>
        /// Built from TransactionTypeCounter, TotalCounter and InvoiceCounterExtension, e.g. 5, 120
        /// and "PP" give "5/120PP"; a null extension adds nothing to the string.
        /// </summary>
        public string InvoiceCounter { get { return $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}"; } }

        public string InvoiceCounterExtension { get; set; }

        /// <summary>
        /// Joins RequestedBy, SignedBy and TotalCounter with hyphens, e.g. "AB12CD34", "EF56GH78"
        /// and 120 give "AB12CD34-EF56GH78-120"; a null code leaves an empty part between the
        /// hyphens.
        /// </summary>
        public string InvoiceNumber { get { return $"{RequestedBy}-{SignedBy}-{TotalCounter}"; } }

        public uint TotalCounter { get; set; }

        public uint TransactionTypeCounter { get; set; }

        public decimal TotalAmount { get; set; }

        public EsirInvoiceTaxes[] TaxItems { get; set; }

        public string VerificationUrl { get; set; }

        public string ExternalInvoiceNumber { get; set; }

        public string Tin { get; set; }

        public string OrganizationName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string LocationName { get; set; }

        /// <summary>
        /// Nullable, so an invoice without an advance payment carries null here rather than zero.
        /// </summary>
        public decimal? AdvancedPaymentAmount { get; set; }

        public decimal? AdvancedPaymentTaxAmount { get; set; }

        public decimal? TotalPaidAmount { get; set; }

        public DateTime Created { get; set; }

        public bool IsVoucher { get; set; }
    }
}
