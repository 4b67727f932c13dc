/*
 * Checks the display texts that the enum wrappers give each enum value, and the properties the API
 * models compute from their own fields. These include the invoice number and counter built from
 * the device's signing answer, the tax label text, the amount left to pay and the summed tax of a
 * preview.
 */
using Esir.Api;
using Esir.Api.EnumWrappers;
using Esir.Api.Invoice;
using Esir.Api.Sdc;

namespace Esir.Tests.Api;

public class ApiModelTests
{
    [Fact]
    public void EveryEnumValueTheUiListsHasOneText()
    {
        // Comparing the count of values with the count of distinct texts fails as soon as two
        // InvoiceType values share a text.
        Assert.Equal(Enum.GetValues<InvoiceType>().Length,
            Enum.GetValues<InvoiceType>().Select(t => new InvoiceTypeEnumWrapper(t).InvoiceTypeText).Distinct().Count());
        // The expected arrays follow Enum.GetValues order, so reordering an enum's members breaks
        // these checks.
        Assert.Equal(new[] { "Prodaja", "Refundacija" },
            Enum.GetValues<TransactionType>().Select(t => new TransactionTypeEnumWrapper(t).TransactionTypeText));
        Assert.Equal(new[] { "POS štampač", "Standardni" },
            Enum.GetValues<PrinterType>().Select(t => new PrinterTypeEnumWrapper(t).PrinterTypeText));
        Assert.Equal(new[] { "L-PFR", "V-PFR" }, Enum.GetValues<SdcType>().Select(t => new SdcTypeEnumWrapper(t).SdcTypeText));
        // The payment report seeds one row per payment type and would throw on a repeated text.
        Assert.Equal(7, new EsirInvoicePaymentTypeReportView().PaymentTypesTotalAmount.Count);
        Assert.Equal("Gotovina", new PaymentTypeEnumWrapper(PaymentType.Cash).PaymentTypeText);
        // The numeric codes are the buyer type values in declaration order; the wrapper has to
        // return them unchanged.
        Assert.Equal(new[] { 10, 11, 12, 20, 21, 22, 23, 30, 31, 32, 33, 34, 35, 36, 40 },
            Enum.GetValues<BuyerTypeEnum>().Select(t => new BuyerTypeEnumWrapper(t).BuyerTypeEnumValue));
        Assert.Equal(new[] { 20, 21, 30, 31, 32, 33, 50, 60 },
            Enum.GetValues<BuyerTypeCost>().Select(t => new BuyerTypeCostEnumWrapper(t).BuyerTypeCostValue));
        Assert.Equal("Nedodeljena", new EsirLicenceStateEnumWrapper(EsirLicenceState.Unassigned).EsirLicenceStateText);
    }

    [Fact]
    public void InvoiceNumberAndCounterAreBuiltFromTheDeviceAnswer()
    {
        var response = new SignInvoiceResponse
        {
            RequestedBy = "AB12CD34", SignedBy = "EF56GH", TotalCounter = 123,
            TransactionTypeCounter = 100, InvoiceCounterExtension = "ПП"
        };

        // The invoice number joins RequestedBy, SignedBy and TotalCounter with hyphens.
        Assert.Equal("AB12CD34-EF56GH-123", response.InvoiceNumber);
        // The invoice counter is TransactionTypeCounter, a slash, TotalCounter and then the
        // extension: 100, 123 and "ПП" give "100/123ПП".
        Assert.Equal("100/123ПП", response.InvoiceCounter);
    }

    [Fact]
    public void TaxLabelTextAndReportTotalsFollowTheirRules()
    {
        // The suffix in brackets follows the invoice and transaction types. Advance with Refund
        // gives "AR", and the default types give "PP".
        Assert.Equal("Ђ (AR)", new TaxRateDTO { TaxLabel = "Ђ", InvoiceType = InvoiceType.Advance, TransactionType = TransactionType.Refund }.TaxLabelText);
        Assert.Equal("Ђ (PP)", new TaxRateDTO { TaxLabel = "Ђ" }.TaxLabelText);
        var print = new EsirInvoicePrint { TotalAmount = 100, AdvancedPaymentAmount = 30 };
        // RemainedToPay subtracts the advance from the total: 100 less 30 is 70.
        Assert.Equal(70, print.RemainedToPay);
        // The total is 0.26, not 0.25, so each 0.125 counts as 0.13 before the amounts are added.
        Assert.Equal(0.26m, new EsirInvoicePreview { TaxRates = [new() { TaxAmount = 0.125m }, new() { TaxAmount = 0.125m }] }.TotalTax);
    }
}
