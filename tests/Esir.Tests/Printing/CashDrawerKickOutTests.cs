using System.Reflection;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core;
using Esir.Core.Exceptions;
using Esir.Core.Printer.Documents;
using Microsoft.Extensions.Logging.Abstractions;
using EsirSettings = Esir.Core.Models.EsirSettings;

namespace Esir.Tests.Printing;

public class CashDrawerKickOutTests
{
    private readonly EsirSettings _Settings = new() { PrinterType = PrinterType.PosPrinter, PrinterName = " TEXT-48 " };
    private readonly PrintingServiceFake _PrintingService = new();

    private EsirRequestProcessor CreateProcessor()
    {
        var persistence = DispatchProxy.Create<IEsirPersistenceService, PersistenceFake>();
        return new EsirRequestProcessor(NullLogger<EsirRequestProcessor>.Instance, null, persistence, new SettingsFake(_Settings),
            null, null, _PrintingService, null, null, null, null, null, null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task InvoiceReceiptOpensTheDrawerAfterTheCutOnlyWhenTheSettingAsks(bool autoKickOut)
    {
        _Settings.AutoCashDrawerKickOut = autoKickOut;

        await CreateProcessor().PrintDocument(1);

        var sent = Assert.Single(_PrintingService.Sent);
        Assert.Equal("TEXT-48", sent.PrinterName);
        var tail = sent.Document.Operations.SkipWhile(o => o is not CutOperation).Select(o => o.GetType()).ToList();
        Assert.Equal(autoKickOut ? new[] { typeof(CutOperation), typeof(CashDrawerKickOutOperation) } : new[] { typeof(CutOperation) }, tail);
    }

    [Fact]
    public async Task DrawerOpensOnlyThroughThePosPrinter()
    {
        await CreateProcessor().CashDrawerKickOut();
        Assert.IsType<CashDrawerKickOutOperation>(Assert.Single(Assert.Single(_PrintingService.Sent).Document.Operations));

        _Settings.PrinterType = PrinterType.Standard;
        await Assert.ThrowsAsync<EsirException>(() => CreateProcessor().CashDrawerKickOut());
        Assert.Single(_PrintingService.Sent);
    }

    public class PersistenceFake : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            Assert.Equal(nameof(IEsirPersistenceService.GetEsirInvoice), method.Name);
            return Task.FromResult(new EsirInvoice
            {
                InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Sale, Cashier = "Ana",
                RequestedBy = "DEMO0001", SignedBy = "DEMO0001", TotalCounter = 1, TotalAmount = 120m,
                TextBefore = Array.Empty<string>(), TextAfter = Array.Empty<string>(),
                Items = new[] { new EsirInvoiceItem { Name = "Hleb", MeasurementUnit = "kom", Quantity = 1, UnitPrice = 120m, TotalAmount = 120m, Labels = Array.Empty<EsirInvoiceItemLabels>() } },
                Payment = new[] { new EsirInvoicePayments { PaymentType = PaymentType.Cash, Amount = 120m } },
            });
        }
    }

    private class SettingsFake(EsirSettings settings) : IEsirSettingsService
    {
        public EsirSettings GetSettings() => settings;
        public Task RefreshSettingsAsync() => Task.CompletedTask;
        public Task UpdateSettingsAsync(Esir.Api.EsirSettings settings) => Task.CompletedTask;
    }

    private class PrintingServiceFake : IPrintingService
    {
        public List<PrintDocument> Sent { get; } = new();
        public Task PrintDocument(PrintDocument printDocument) { Sent.Add(printDocument); return Task.CompletedTask; }
        public Task PrintingServiceAttention() => Task.CompletedTask;
        public Task<IEnumerable<PrinterInfo>> GetPrinters() => Task.FromResult(Enumerable.Empty<PrinterInfo>());
    }
}
