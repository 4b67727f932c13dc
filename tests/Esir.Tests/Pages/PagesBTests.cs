using DocumentFormat.OpenXml.Packaging;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Client.Services;
using Esir.Tests.Issuing;

namespace Esir.Tests.Pages;

/// <summary>
/// Rules of the invoice page, the PIN dialog and the report pages, through the client's API calls
/// against the server and the signing device stand-in.
/// </summary>
public class PagesBTests : IClassFixture<IssuingFixture>
{
    private readonly EsirApiCalls _Api;

    public PagesBTests(IssuingFixture fixture)
    {
        _Api = new EsirApiCalls(fixture.Server.CreateClient());
    }

    private Task<IssueInvoiceResponse> Issue(string cashier, TransactionType transaction, string? buyerId = null, IssueInvoiceResponse? reference = null) => _Api.IssueInvoice(new IssueInvoiceRequest
    {
        InvoiceType = InvoiceType.Normal, TransactionType = transaction, Cashier = cashier, BuyerId = buyerId,
        ReferentDocumentNumber = reference?.InvoiceNumber, ReferentDocumentDT = reference is null ? null : Convert.ToDateTime(reference.SdcDateTime),
        Items = [new InvoiceItem { Name = "Hleb", Code = "1001", MeasurementUnit = "kom", Quantity = 2, UnitPrice = 60, TotalAmount = 120, Labels = ["A"] }],
        Payment = [new SignInvoicePayment { PaymentType = PaymentType.Cash, Amount = 120 }]
    });

    [Fact]
    public async Task PinDialogGetsTheDeviceCodeWithoutItsQuotes()
    {
        Assert.Equal("2100", await _Api.VerifyPin("1111"));
        Assert.Equal("0100", await _Api.VerifyPin("1234"));
    }

    [Fact]
    public async Task CashierReportCountsARefundToTheShopsOwnTinAsStornoAndOthersAsRefunds()
    {
        var first = await Issue("PB-K", TransactionType.Sale);
        await Issue("PB-K", TransactionType.Refund, "10:" + (await _Api.GetEsirInvoicePrint(first.InvoiceId)).Tin, first);
        var second = await Issue("PB-K", TransactionType.Sale);
        await Issue("PB-K", TransactionType.Refund, "11:0101990710006", second);
        await Issue("PB-other", TransactionType.Sale);

        var report = await _Api.GetCashierReport(new CashierReportParameters { DateFrom = DateTime.Today, DateTo = DateTime.Today, CashierName = "PB-K" });

        Assert.Equal((240m, 120m, 120m, 0m), (report.TurnoverSale, report.TurnoverCancellation, report.TurnoverRefund, report.TurnoverTotal));
    }

    [Fact]
    public async Task SaleOverviewExportIsAWorkbookWithTheDaysInvoices()
    {
        var sale = await Issue("PB-X", TransactionType.Sale);

        var bytes = await _Api.ExportSaleOverviewToExcel(new EsirSaleOverviewRequest { DateFrom = DateTime.Today, DateTo = DateTime.Today, IncludeAdvance = true });

        using var workbook = SpreadsheetDocument.Open(new MemoryStream(bytes!), false);
        Assert.Contains(sale.InvoiceNumber!, workbook.WorkbookPart!.WorksheetParts.Single().Worksheet.InnerText);
    }
}
