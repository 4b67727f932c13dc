using Esir.Tests.Core;
using static Esir.Tests.FileMode.FileModeServer;

namespace Esir.Tests.FileMode;

/// <summary>
/// Request files answered by the file processor the server starts, after file mode was switched on
/// in the settings of the running server.
/// </summary>
public class FileModeServerTests : IClassFixture<FileModeServer>
{
    private readonly FileModeServer _Server;

    public FileModeServerTests(FileModeServer server)
    {
        _Server = server;
    }

    private Task<string> AnswerSample(string name) => _Server.Answer(name, File.ReadAllText(Samples.PathOf(name)));

    private string Printed() => string.Concat(Directory.GetFiles(_Server.PrintedFolder).Select(File.ReadAllText));

    [Fact]
    public async Task AnInvoiceIsSignedStoredPrintedAndAnswered()
    {
        var answer = await AnswerSample("0004_issue_invoice.req");

        Assert.Contains(Line("SignedBy", DEVICE_UID), answer);
        Assert.Contains(Line("InvoiceCounter", "1/1/NS"), answer);
        Assert.Contains(Line("TotalAmount", "230.00"), answer);
        Assert.Contains(Line("InvoiceSentToPrinter", "True"), answer);
        Assert.EndsWith(Line("Label", "B") + "\n" + Line("CategoryName", "VAT") + "\n" + Line("CategoryType", "0") + "\n"
            + Line("Rate", "10.00") + "\n" + Line("Amount", "10.0000") + "\n", answer);
        Assert.Contains("Hvala na kupovini!", Printed());

        var again = await _Server.Answer("0005_last_signed.req", "GetLastSignedInvoice\n" + Line("RequestId", "POS-REQ-000123") + "\n");
        Assert.Contains(Line("InvoiceNumber", $"{DEVICE_UID}-{DEVICE_UID}-1"), again);
    }

    [Fact]
    public async Task PinAndStatusAreAnsweredByTheDevice()
    {
        Assert.Equal(File.ReadAllText(Samples.PathOf("expected_rsp/0001_verify_pin.rsp")), await AnswerSample("0001_verify_pin.req"));

        var status = await AnswerSample("0002_get_status.req");
        Assert.StartsWith("GetStatusResponse", status);
        Assert.Contains(Line("IsPinRequired", "False"), status);
        Assert.Contains(Line("CardSerialNumber", DEVICE_UID), status);
    }

    [Fact]
    public async Task ItemsAreImportedAndDeleted()
    {
        Assert.Equal(Line("Response", "OK") + "\n", await AnswerSample("0003_import_items.req"));
        Assert.Equal(Line("Response", "OK") + "\n",
            await _Server.Answer("0006_delete_items.req", "DeleteItems\n" + Line("Codes", "1") + "\n" + Line("Code", "2002") + "\n"));

        var codes = (await _Server.Processor.GetAllItems()).Select(i => i.Code).ToList();
        Assert.Contains("2001", codes);
        Assert.DoesNotContain("2002", codes);
    }

    [Fact]
    public async Task ReportsArePrintedAndTheItemsReportAnswered()
    {
        var today = DateTime.Today.ToString("yyyy-MM-dd");

        Assert.Equal(Line("PrintDailyReportResponse", "OK") + "\n",
            await _Server.Answer("0007_daily_report.req", "PrintDailyReport\n" + Line("DateFrom", today) + "\n"));
        Assert.Contains("DNEVNI IZVEŠTAJ", Printed());

        var itemsReport = await _Server.Answer("0008_items_report.req",
            "GetPeriodicItemsReport\n" + Line("DateFrom", "2025-01-01") + "\n" + Line("DateTo", today) + "\n");
        Assert.StartsWith(Line("GetItemsReportResponse", "") + "\n\n" + Line("Sold Items: ", ""), itemsReport);
    }

    [Fact]
    public async Task BadFilesAreSetAsideOrAnsweredWithTheirError()
    {
        await File.WriteAllTextAsync(Path.Combine(_Server.InputFolder, "0009 bad name.req"), "GetStatus\n");
        for (var i = 0; i < 100 && !File.Exists(Path.Combine(_Server.OutputFolder, "Invalid", "0009 bad name.req")); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(File.Exists(Path.Combine(_Server.OutputFolder, "Invalid", "0009 bad name.req")));

        Assert.Equal(string.Join("\n", Line("Error", ""), Line("Message", "Parsing file data error"), Line("Code", "01"),
                Line("Details", "1"), Line("Detail", "Expected token not found. Expected: Pin Found: GetStatus"), ""),
            await _Server.Answer("0010_parse_error.req", "VerifyPIN\nGetStatus\n"));

        // The device refuses an item without a name; its details are the answer.
        var refused = await _Server.Answer("0011_refused.req", string.Join("\n", "IssueInvoice", "Header",
            Line("InvoiceType", "Normal"), Line("TransactionType", "Sale"), Line("Items", "1"), "Item",
            Line("ItemName", " "), Line("ItemCode", "9"), Line("ItemUnit", "kom"), Line("ItemQuantity", "1"),
            Line("ItemPrice", "1.00"), Line("ItemTotalAmount", "1.00"), Line("ItemLabels", "A"), Line("Payments", "1"),
            "Payment", Line("PaymentType", "Cash"), Line("PaymentAmount", "1.00"), ""));
        Assert.Equal(string.Join("\n", Line("Error", ""), Line("Message", "Sdc error"), Line("Code", "03"),
            Line("Details", "1"), Line("Detail", "items[0].name: Naziv stavke je obavezan"), ""), refused);
    }
}
