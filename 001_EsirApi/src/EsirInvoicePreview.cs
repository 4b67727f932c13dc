/*
 * Flat invoice model for preview, holding header, buyer, item, tax and payment data plus computed
 * display members. The computed members read other properties on each access and store nothing.
 * The counters, tax rows and QR bytes must therefore be filled before the text or totals are read.
 * Enum labels come from InvoiceTypeEnumWrapper.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Esir.Api.Sdc;

namespace Esir.Api;

public class EsirInvoicePreview
{
    public int Id { get; set; }

    public string[]? TextAfter { get; set; }
    public string[]? TextBefore { get; set; }
    public List<EsirItemGrid>? GridItems { get; set; }
    public List<IssueTaxRatesGrid>? TaxRates { get; set; }
    public decimal TotalReturnAmount { get; set; }
    public List<IssuePaymentTypesGrid>? PaymentMethods { get; set; }
    /// <summary>
    /// Rounds each tax row to 2 places before summing, e.g. rows 1.005 and 2.345 give 1.01 + 2.35 =
    /// 3.36, not 3.35; TaxRates must be non-null when this is read.
    /// </summary>
    public decimal TotalTax => TaxRates!.Sum(x => RoundMoney(x.TaxAmount, 2));
    /// <summary>
    /// Midpoint values round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal RoundMoney(decimal value, int decimalPlaces) => Math.Round(value, decimalPlaces,
                                                                         MidpointRounding.AwayFromZero);

    public string? ReferentDocumentNumber { get; set; }
    public string? RequestedBy { get; set; }
    public string? SdcDateTime { get; set; }
    /// <summary>
    /// Puts no separator before the extension, e.g. counters 5 and 12 with "AB" give "5/12AB"; a
    /// null extension adds nothing.
    /// </summary>
    public string InvoiceCounter => $"{TransactionTypeCounter}/{TotalCounter}{InvoiceCounterExtension}";
    public string? InvoiceCounterExtension { get; set; }
    public string InvoiceNumber => $"{RequestedBy}-{SignedBy}-{TotalCounter}";
    public string? SignedBy { get; set; }
    public uint TransactionTypeCounter { get; set; }
    public string? Cashier { get; set; }
    public string? BuyerId { get; set; }
    public string? City { get; set; }
    public string? Address { get; set; }
    public string? Tin { get; set; }
    public string? LocationName { get; set; }
    public string? OrganizationName { get; set; }
    public string? VerificationUrl { get; set; }
    public byte[]? VerificationQRCode { get; set; }

    public decimal? AdvancedPaymentAmount { get; set; }
    public decimal? AdvancedPaymentTaxAmount { get; set; }
    public InvoiceType? InvoiceType { get; set; }
    /// <summary>
    /// Empty string, not null, when no QR bytes are set, and an empty array also yields an empty
    /// string; ImageDataURL then stays empty instead of getting the data-URL prefix.
    /// </summary>
    public string? ImageSrc => VerificationQRCode == null ? "" : System.Convert.ToBase64String(VerificationQRCode);
    public string? ImageDataURL => ImageSrc != "" ? string.Format("data:image/jpeg;base64,{0}", ImageSrc) : "";
    public TransactionType? TransactionType { get; set; }
    public DateTime? DateTimeOfIssue { get; set; }
    public string? BuyerCostCenterId { get; set; }
    public string? EsirInvoiceNumber { get; set; }
    public string? TransactionTypeText { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal RemainingAmount { get; set; }
    public string? InvoiceTypeText => new InvoiceTypeEnumWrapper(this.InvoiceType).InvoiceTypeText;
    public DateTime? ReferentDocumentDateTime { get; set; }
    public string? ReferentDocumentDTText => ReferentDocumentDateTime?.ToString("dd.MM.yyyy. HH:mm");
    public string? DateTimeOfIssueText => DateTimeOfIssue?.ToString("dd.MM.yyyy. HH:mm");
    public uint TotalCounter { get; set; }
}
