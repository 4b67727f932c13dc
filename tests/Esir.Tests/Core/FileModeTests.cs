/*
 * Checks file mode from end to end. The Parser turns request files into request objects. It raises
 * ParserException on a broken structure and one plain exception listing every bad field.
 * ResponseProcessor writes answers that match the stored expected files byte for byte. FileUtils
 * checks request file names and moves request files into the output folder or its Invalid
 * subfolder. Samples locates the sample request and expected response files that these checks
 * share with InvoiceJobTests.
 */
using System.Text;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Core;
using EsirSettings = Esir.Core.Models.EsirSettings;

namespace Esir.Tests.Core;

public class FileModeTests
{
    /// <summary>
    /// The text is wrapped in a UTF-8 memory stream so inline requests go through the same Parser
    /// as files.
    /// </summary>
    private static object Parse(string text) => new Parser(new MemoryStream(Encoding.UTF8.GetBytes(text))).Parse();

    /// <summary>
    /// The stream is disposed once Parse returns, so the Parser must read everything before then.
    /// </summary>
    private static object ParseSample(string name)
    {
        using var stream = File.OpenRead(Samples.PathOf(name));
        return new Parser(stream).Parse();
    }

    [Fact]
    public void SampleRequestsParseIntoTheirRequests()
    {
        // VPIN carries the PIN line of the sample.
        Assert.Equal("1234", Assert.IsType<VerifyPin>(ParseSample("0001_verify_pin.req")).VPIN);
        Assert.IsType<GetEsirStatus>(ParseSample("0002_get_status.req"));

        var import = Assert.IsType<ImportItems>(ParseSample("0003_import_items.req"));
        Assert.Equal(new[] { "Jogurt 0.5l", "Kafa 200g" }, import.Items.Select(i => i.Name));
        Assert.Equal(new[] { 95.50m, 340.00m }, import.Items.Select(i => i.UnitPrice));
        // An item without an external id line gets null rather than an empty string.
        Assert.Equal(new[] { "ERP-2001", null }, import.Items.Select(i => i.ExternalId));
        Assert.Equal(new[] { "A" }, import.Items[1].Labels);

        // The comment line is skipped; header fields keep their meaning whatever their order.
        var invoice = Assert.IsType<IssueInvoiceRequest>(ParseSample("0004_issue_invoice.req"));
        Assert.Equal((InvoiceType.Normal, TransactionType.Sale), (invoice.InvoiceType, invoice.TransactionType));
        // The issue time is read without a time zone, as a plain DateTime.
        Assert.Equal(new DateTime(2025, 1, 15, 10, 29, 0), invoice.DateAndTimeOfIssue);
        Assert.Equal(("Ana", "POS-000123", "POS-REQ-000123", "sr-Latn-RS"),
            (invoice.Cashier, invoice.InvoiceNumber, invoice.RequestId, invoice.AcceptLanguages));
        // The second sample item has no GTIN line, so its Gtin is null.
        Assert.Equal(new[] { "8600000000017", null }, invoice.Items!.Select(i => i.Gtin));
        Assert.Equal(new[] { 120.00m, 110.00m }, invoice.Items!.Select(i => i.TotalAmount));
        Assert.Equal(new[] { "B" }, invoice.Items![1].Labels);
        // The payment keeps the tendered 250.00; any change is not subtracted here.
        Assert.Equal((PaymentType.Cash, 250.00m), (invoice.Payment!.Single().PaymentType, invoice.Payment!.Single().Amount));
        Assert.Equal(new[] { "Hvala na kupovini!" }, invoice.TextAfter);
    }

    [Fact]
    public void MalformedFilesAreRejected()
    {
        // A broken file structure is a ParserException (error code 01).
        Assert.Throws<ParserException>(() => Parse("VerifyPIN\nGetStatus\n"));
        // GetStatus takes no body, so an extra line after it is refused.
        Assert.Throws<ParserException>(() => Parse("GetStatus\nAttention\n"));
        // An item count that is not a number is a structural error, not a field error.
        Assert.Throws<ParserException>(() => Parse("IssueInvoice\nHeader\nItems                         x\n"));

        // A well-formed invoice with bad or missing fields lists every field in one plain exception (code 04).
        var ex = Assert.Throws<Exception>(() => Parse(
            "IssueInvoice\nHeader\nInvoiceType                   Gift\nTransactionType               Sale\n" +
            "Items                         1\nItem                          1\nItemName                      Hleb\n" +
            "ItemCode                      1\nItemUnit                      kom\nItemQuantity                  1\n" +
            "ItemPrice                     abc\nItemTotalAmount               1\nItemLabels                    A\n" +
            "Payments                      1\nPayment                       1\nPaymentType                   Cash\n"));
        // Errors are joined by ";" in file order, each as field:value. Item and payment fields
        // carry their number as a prefix, and a missing payment amount shows an empty value.
        Assert.Equal("One or more errors found while creating request: InvoiceType:Gift;Item1 ItemPrice:abc;Payment1 PaymentAmount:", ex.Message);
    }

    [Fact]
    public void ReportRequestsTakeTheirFieldsInAnyOrderAndRejectMissingDates()
    {
        // Builds request lines with the key padded to 30 characters before the value; lines
        // without a space are kept whole. "Cashier Ana" becomes "Cashier" plus 23 spaces and then
        // "Ana".
        static string Lines(params string[] lines) => string.Concat(lines.Select(l => l.Contains(' ') ? l[..l.IndexOf(' ')].PadRight(30) + l[(l.IndexOf(' ') + 1)..] + "\n" : l + "\n"));

        // The cashier may come first, and a last line of spaces ends the file like an empty one.
        var cashier = Assert.IsType<CashierReportParameters>(Parse(Lines("PrintCashierReport", "Cashier Ana", "DateFrom 2025-01-01", "DateTo 2025-01-31") + "   "));
        Assert.Equal(("Ana", new DateTime(2025, 1, 1), new DateTime(2025, 1, 31)), (cashier.CashierName, cashier.DateFrom, cashier.DateTo));
        // The Cashier value is taken as text even when it looks like a date and comes last.
        Assert.Equal("2025-01-01", Assert.IsType<CashierReportParameters>(Parse(Lines("PrintCashierReport", "DateFrom 2025-01-01", "DateTo 2025-01-31", "Cashier 2025-01-01"))).CashierName);

        // Without a Cashier line the cashier report is refused, even with both dates present.
        Assert.Throws<ParserException>(() => Parse(Lines("PrintCashierReport", "DateFrom 2025-01-01", "DateTo 2025-01-31")));
        // A missing DateTo is refused, as are a key without a value, month 13 and a daily report
        // whose DateFrom is empty.
        Assert.Throws<ParserException>(() => Parse(Lines("PrintPeriodicReport", "DateFrom 2025-01-01")));
        Assert.Throws<ParserException>(() => Parse(Lines("PrintPeriodicReport", "DateFrom", "DateTo 2025-01-31")));
        Assert.Throws<ParserException>(() => Parse(Lines("GetPeriodicItemsReport", "DateFrom 2025-13-01", "DateTo 2025-01-31")));
        Assert.Throws<ParserException>(() => Parse(Lines("PrintDailyReport", "DateFrom")));
    }

    [Fact]
    public void ResponsesMatchTheExpectedFiles()
    {
        // The output folder does not exist yet: the first answer creates it.
        var settings = new EsirSettings { OutputFolder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Output") };

        // The PIN answer is passed as the JSON string the client receives, quotes included.
        ResponseProcessor.ProcessVerifyPinResponse("\"0100\"", "0001_verify_pin.req", settings);
        ResponseProcessor.ProcessGetStatusResponse(new EsirStatus { CardSerialNumber = "DEMO0001" }, "0002_get_status.req", settings);
        ResponseProcessor.ProcessImportItemsResponse("0003_import_items.req", settings);
        // The invoice answer is the one InvoiceJobTests builds, so both tests rest on the same
        // device answer.
        ResponseProcessor.ProcessCreateInvoiceResponse(InvoiceJobTests.SampleResponse(), "0004_issue_invoice.req", settings);

        // Exactly four expected files, one for each answer written above. Each is compared with
        // the output file of the same name.
        var expectedFiles = Directory.GetFiles(Path.Combine(Samples.Dir, "expected_rsp"));
        Assert.Equal(4, expectedFiles.Length);
        foreach (var expected in expectedFiles)
        {
            Assert.Equal(File.ReadAllText(expected), File.ReadAllText(Path.Combine(settings.OutputFolder, Path.GetFileName(expected))));
        }
    }

    [Fact]
    public void RequestsAreMovedAndErrorsAnsweredInTheOutputFolder()
    {
        // An upper-case extension is accepted. A space in the name, or a name ending in .tmp, is
        // refused.
        Assert.True(FileUtils.FileNameValid("/in/0001_A.REQ", out _));
        Assert.False(FileUtils.FileNameValid("/in/a b.req", out var error));
        Assert.Equal("Invalid file name format!", error);
        Assert.False(FileUtils.FileNameValid("/in/a.req.tmp", out _));

        var root = Directory.CreateTempSubdirectory().FullName;
        var settings = new EsirSettings { InputFolder = Path.Combine(root, "in"), OutputFolder = Path.Combine(root, "out") };
        Directory.CreateDirectory(settings.InputFolder);
        File.WriteAllText(Path.Combine(settings.InputFolder, "bad.req"), "x");
        File.WriteAllText(Path.Combine(settings.InputFolder, "a.tmp"), "x");

        // The request is moved into the output folder, and the given text is written beside it as
        // a .rsp of the same base name.
        FileUtils.MoveToOutput(Path.Combine(settings.InputFolder, "bad.req"), settings, "Error\n");
        // Invalid files go to an Invalid subfolder of the output folder, which is created as
        // needed.
        FileUtils.MoveToInvalid(Path.Combine(settings.InputFolder, "a.tmp"), settings);

        // Both moves empty the input folder; nothing is copied.
        Assert.Empty(Directory.GetFiles(settings.InputFolder));
        Assert.True(File.Exists(Path.Combine(settings.OutputFolder, "bad.req")));
        Assert.Equal("Error\n", File.ReadAllText(Path.Combine(settings.OutputFolder, "bad.rsp")));
        Assert.True(File.Exists(Path.Combine(settings.OutputFolder, "Invalid", "a.tmp")));
    }
}
