/*
 * Holds every value needed to print one invoice: the header, the counters, buyer and
 * advance-payment data, and the item, payment and tax lines. Most members are plain settable
 * properties. InvoiceCounter, InvoiceNumber, AdvancedPaymentVisible and RemainedToPay are computed
 * from those properties each time they are read, so they cannot drift from their inputs.
 */
using Esir.Api.Sdc;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Esir.Api.Taxes;

namespace Esir.Api
{
    public class EsirInvoicePrint
    {
        public string StartInvoiceText { get; set; }
        public string EndInvoiceText { get; set; }

        public string Title { get; set; }
        public string EsirNumber { get; set; }
        /// <summary>
        /// With TransactionTypeCounter 5, TotalCounter 12 and extension "X" this gives "5/12X". A
        /// null extension is printed as nothing, giving "5/12".
        /// </summary>
        public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}";
        public string InvoiceCounterExtension { get; set; }
        /// <summary>
        /// Built from the two signer identifiers and the total counter. RequestedBy "R1", SignedBy
        /// "S1" and TotalCounter 12 give "R1-S1-12".
        /// </summary>
        public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
        public uint TotalCounter { get; set; }
        public uint TransactionTypeCounter { get; set; }
        public decimal TotalAmount { get; set; }
        public string RequestedBy { get; set; }
        public string SignedBy { get; set; }
        public string DateTimeOfIssue { get; set; }
        public string SdcDateTime { get; set; }
        public string VerificationUrl { get; set; }
        public string Tin { get; set; }
        public string OrganizationName { get; set; }
        public string LocationName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }

        public string BuyerId { get; set; }
        public string BuyerCostCenterId { get; set; }
        public bool BuyerCostCenterIdVisible { get; set; }
        public bool BuyerIdVisible { get; set; }
        public string Cashier { get; set; }
        /// <summary>
        /// True only when an advance amount has been set. A zero advance still counts as set and
        /// makes this true.
        /// </summary>
        public bool AdvancedPaymentVisible => AdvancedPaymentAmount.HasValue;
        public decimal? AdvancedPaymentAmount { get; set; }
        public decimal? AdvancedPaymentTaxAmount { get; set; }
        /// <summary>
        /// Total 100 with an advance of 30 gives 70. With no advance, the whole total remains.
        /// </summary>
        public decimal RemainedToPay => TotalAmount - (AdvancedPaymentAmount ?? 0);
        public string TextBefore { get; set; }
        public string TextAfter { get; set; }
        public bool IsFiscalInvoice { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public bool BuyerSignatureVisible { get; set; }
        public string ReferentDocumentNumber { get; set; }
        public string ReferentDocumentDateTime { get; set; }
        public decimal TotalReturnAmount { get; set; }
        public bool IsSale { get; set; }





        /// <summary>
        /// The three line lists start out empty rather than null, so callers can add to them or
        /// loop over them without a null check.
        /// </summary>
        public List<EsirInvoiceItemPrint> Items { get; set; } = new List<EsirInvoiceItemPrint>();

        public List<EsirInvoicePaymentPrint> Payments { get; set; } = new List<EsirInvoicePaymentPrint>();

        public List<EsirInvoiceTaxPrint> Taxes { get; set; } = new List<EsirInvoiceTaxPrint>();
    }
}
