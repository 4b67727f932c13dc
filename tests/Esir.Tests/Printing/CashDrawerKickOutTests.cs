/*
 * Tests how the request processor prints a cash invoice and opens the cash drawer, using fakes in
 * place of persistence, settings and printing. Each test changes the shared settings object and
 * then builds a processor whose settings fake returns that same object. Every document the
 * processor hands to printing is recorded, so the tests check what would have been sent to the
 * printer.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core;
using Esir.Core.Exceptions;
using Esir.Core.Printer.Documents;
using Esir.Tests.Core;
using Microsoft.Extensions.Logging.Abstractions;
using EsirSettings = Esir.Core.Models.EsirSettings;

namespace Esir.Tests.Printing;

public class CashDrawerKickOutTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so changes to this object last for one test only;
    /// the padded name checks that the processor trims it.
    /// </summary>
    private readonly EsirSettings _Settings = new() { PrinterType = PrinterType.PosPrinter, PrinterName = " TEXT-48 " };
    /// <summary>
    /// Gets every document that the printing fake receives, in call order.
    /// </summary>
    private readonly List<PrintDocument> _Sent = new();

    /// <summary>
    /// Only the persistence, settings and printing dependencies are fakes; every other dependency
    /// is null, so the tested paths must not reach them.
    /// </summary>
    private EsirRequestProcessor Processor()
    {
        // A cash sale of one item for 120, returned for any invoice id.
        var invoice = new EsirInvoice
        {
            InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Sale, TotalAmount = 120m,
            TextBefore = [], TextAfter = [],
            Items = [new EsirInvoiceItem { Name = "Hleb", MeasurementUnit = "kom", Quantity = 1, UnitPrice = 120m, TotalAmount = 120m, Labels = [] }],
            Payment = [new EsirInvoicePayments { PaymentType = PaymentType.Cash, Amount = 120m }],
        };
        return new EsirRequestProcessor(NullLogger<EsirRequestProcessor>.Instance, null,
            Fake<IEsirPersistenceService>.With(("GetEsirInvoice", _ => Task.FromResult(invoice))),
            Fake<IEsirSettingsService>.With(("GetSettings", _ => _Settings)), null, null,
            Fake<IPrintingService>.With(("PrintDocument", a => { _Sent.Add((PrintDocument)a[0]!); return Task.CompletedTask; })),
            null, null, null, null, null, null, null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task InvoiceReceiptOpensTheDrawerAfterTheCutOnlyWhenTheSettingAsks(bool autoKickOut)
    {
        // Set before printing, because the processor reads the setting while it builds the
        // receipt.
        _Settings.AutoCashDrawerKickOut = autoKickOut;

        await Processor().PrintDocument(1);

        // One invoice print must produce exactly one document.
        var sent = Assert.Single(_Sent);
        // The padded name " TEXT-48 " has reached the printer trimmed.
        Assert.Equal("TEXT-48", sent.PrinterName);
        // SkipWhile drops everything before the first cut, leaving the cut and whatever follows
        // it.
        var tail = sent.Document!.Operations.SkipWhile(o => o is not CutOperation).Select(o => o.GetType());
        Assert.Equal(autoKickOut ? [typeof(CutOperation), typeof(CashDrawerKickOutOperation)] : [typeof(CutOperation)], tail);
    }

    [Fact]
    public async Task DrawerOpensOnlyThroughThePosPrinter()
    {
        await Processor().CashDrawerKickOut();
        // A drawer opened on its own is a document whose only operation is the kick-out.
        Assert.IsType<CashDrawerKickOutOperation>(Assert.Single(Assert.Single(_Sent).Document!.Operations));

        _Settings.PrinterType = PrinterType.Standard;
        // With a standard printer the request fails with EsirException before anything is printed,
        // so the recorded count stays at one.
        await Assert.ThrowsAsync<EsirException>(() => Processor().CashDrawerKickOut());
        Assert.Single(_Sent);
    }
}
