/*
 * Flat invoice model for listing and display, combining stored fields with computed text members.
 * The counter, number and text properties are rebuilt from stored fields on each read. Enum labels
 * are taken from TransactionTypeEnumWrapper and InvoiceTypeEnumWrapper. ReferentDocumentNumber
 * carries a pattern check for data-annotation validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Esir.Api.Sdc;

namespace Esir.Api
{
    public class EsirInvoiceView
    {
        public int Id { get; set; }
        public DateTime? DateTimeOfIssue { get; set; }
        public string? RequestId { get; set; }
        public string[]? TextAfter { get; set; }
        public string[]? TextBefore { get; set; }
        public InvoiceType? InvoiceType { get; set; }
        public TransactionType? TransactionType { get; set; }
        public List<EsirPaymentType>? PaymentTypes { get; set; }
        public string? Cashier { get; set; }
        public string? BuyerId { get; set; }
        public string? EsirInvoiceNumber { get; set; }
        /// <summary>
        /// Allows up to 10 word characters, a hyphen, up to 6 word characters, a hyphen and up to 6
        /// digits, e.g. "AB12CD34-EF56GH-123"; every part may be empty, so "--" also matches, and a
        /// null value passes.
        /// </summary>
        [RegularExpression("^[\\w]{0,10}[-][\\w]{0,6}[-][\\d]{0,6}$", ErrorMessage = "Referentni broj mora da bude u odgovarajućoj formi!")]
        public string? ReferentDocumentNumber { get; set; }
    
        public DateTime? ReferentDocumentDateTime { get; set; }
        public string? RequestedBy { get; set; }
        public string? SignedBy { get; set; }
        /// <summary>
        /// 2021-03-01T09:37:17.794
        /// </summary>
        public string? SdcDateTime { get; set; }
        /// <summary>
        /// Counters 5 and 12 with extension "AB" give "5/12AB"; no separator precedes the
        /// extension.
        /// </summary>
        public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}";

        public string? InvoiceCounterExtension { get; set; }
        public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
        public uint TotalCounter { get; set; }
        public uint TransactionTypeCounter { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Formats with two decimals and group separators in the current culture, e.g. 1234.5 gives
        /// "1,234.50" under an English culture.
        /// </summary>
        public string TotalAmountToString => TotalAmount.ToString("N2");
        public string? BuyerCostCenterId { get; set; }
        /// <summary>
        /// Throws NotSupportedException for a value the wrapper's switch does not map; null gives
        /// an empty string.
        /// </summary>
        public string? TransactionTypeText => new TransactionTypeEnumWrapper(this.TransactionType).TransactionTypeText;
        public string? InvoiceTypeText => new InvoiceTypeEnumWrapper(this.InvoiceType).InvoiceTypeText;
        public string? ReferentDocumentDTText => ReferentDocumentDateTime?.ToString("dd.MM.yyyy. HH:mm");
        public string? TotalCounterText => TotalCounter.ToString();
        public string? City { get; set; }
        public string? Address { get; set; }
        public string? Tin { get; set; }
        public string? OrganizationName { get; set; }
        public string? VerificationUrl { get; set; }
        public byte[]? VerificationQRCode { get; set; }
        public decimal? AdvancedPaymentAmount { get; set; }
        public decimal? AdvancedPaymentTaxAmount { get; set; }
        public bool IsVoucher { get; set; }

    }
}
