using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Core;

namespace Esir.Tests.Persistence;

public class InvoicePersistenceTests : IAsyncLifetime
{
    private readonly TempDatabase _Db = new();

    public Task InitializeAsync() => _Db.InitializeAsync();

    public Task DisposeAsync() => _Db.DisposeAsync();

    [Fact]
    public async Task InvoiceIsSavedBeforeSigningUpdatedWithTheAnswerAndReadBackWhole()
    {
        var service = _Db.Service;
        var id = await service.SaveInvoice(NewInvoice("req-1", "ext-1", ["A", "B"]), "{\"sign\":1}");

        var unsigned = await service.GetInvoiceByRequestId("req-1");
        Assert.Null(unsigned.SdcDateTime);
        Assert.Empty(unsigned.TaxItems);

        var answer = Answer(7, "2025-01-15T10:30:00.000+01:00");
        Assert.True(await service.UpdateInvoice(id, answer, new SignInvoiceResponse { Signature = "sig" }));
        // The recovery paths write the same answer again.
        Assert.True(await service.UpdateInvoice(id, answer, new SignInvoiceResponse()));
        Assert.False(await service.UpdateInvoice(id + 100, answer, new SignInvoiceResponse()));

        var invoice = await service.GetEsirInvoice(id);
        Assert.Equal("AAAA1111-BBBB2222-7", invoice.InvoiceNumber);
        Assert.Equal("2025-01-15T10:30:00.000+01:00", invoice.SdcDateTime);
        Assert.Equal("Beograd", invoice.City);
        Assert.Equal(["Hleb", "Mleko"], invoice.Items.Select(i => i.Name));
        Assert.All(invoice.Items, i => Assert.Equal(id, i.InvoiceId));
        Assert.Equal(["A", "B"], invoice.Items[0].Labels.Select(l => l.Label));
        Assert.Equal([1000m, 200m], invoice.Payment.Select(p => p.Amount));
        Assert.Equal(("A", 20m), (invoice.TaxItems.Single().Label, invoice.TaxItems.Single().Rate));

        Assert.Equal(id, (await service.GetInvoiceByExternalRequestId("ext-1")).Id);
        Assert.Equal(id, (await service.GetEsirInvoiceByInvoiceNumber("AAAA1111-BBBB2222-7")).Id);
        Assert.Null(await service.GetEsirInvoiceByInvoiceNumber("AAAA1111-BBBB2222-8"));
        Assert.Null(await service.GetEsirInvoiceByInvoiceNumber("not-a-number"));

        // One row per label of each line, grouped again by the request processor.
        var rows = await service.GetInvoiceItems(id);
        Assert.Equal(["A", "B", "A"], rows.Select(r => r.Label));
        Assert.Equal(2, rows.Select(r => r.Id).Distinct().Count());
        Assert.Equal(["Gotovina", "Platna kartica"], (await service.GetInvoicePaymentTypes(id)).Select(p => p.Name));
    }

    [Fact]
    public async Task SearchAndReportsFilterBySignedStateTypeNumberAndWholeDays()
    {
        var service = _Db.Service;
        var sale = await Signed(NewInvoice("r1", "e1", ["A"]), 1, "2025-01-15T23:59:00.000+01:00");
        var voucherSpend = NewInvoice("r2", "e2", ["A"]);
        voucherSpend.ReferentDocumentNumber = "AAAA1111-BBBB2222-1";
        voucherSpend.Payment = [new EsirInvoicePayments { PaymentType = PaymentType.Voucher, Amount = 1200m }];
        await Signed(voucherSpend, 2, "2025-01-16T08:00:00.000+01:00");
        var copy = NewInvoice("r3", "e3", ["A"]);
        copy.InvoiceType = InvoiceType.Copy;
        await Signed(copy, 3, "2025-01-15T12:00:00.000+01:00");
        var unsigned = await service.SaveInvoice(NewInvoice("r4", "e4", ["A"]), "{}");

        var day = new DateTime(2025, 1, 15, 18, 0, 0);
        Assert.Equal([3, 1], (await service.SearchInvoices(new EsirInvoiceFilters { SdcTimeFrom = day, SdcTimeTo = day })).Select(v => (int)v.TotalCounter));
        // An unsigned invoice is dated by Created.
        Assert.Equal([unsigned], (await service.SearchInvoices(new EsirInvoiceFilters { ShowDefective = true, SdcTimeFrom = day, SdcTimeTo = day })).Select(v => v.Id));
        Assert.Empty(await service.SearchInvoices(new EsirInvoiceFilters { ShowDefective = true, SdcTimeFrom = day.AddDays(1) }));
        Assert.Equal([2], (await service.SearchInvoices(new EsirInvoiceFilters { PaymentType = PaymentType.Voucher })).Select(v => (int)v.TotalCounter));
        Assert.Equal([3], (await service.SearchInvoices(new EsirInvoiceFilters { InvoiceType = [InvoiceType.Copy] })).Select(v => (int)v.TotalCounter));
        Assert.Equal([sale], (await service.SearchInvoices(new EsirInvoiceFilters { InvoiceNumber = "bbbb2222-1" })).Select(v => v.Id));
        Assert.Equal(3, (await service.SearchInvoices(new EsirInvoiceFilters { BuyerTin = "123456789" })).Count);
        Assert.Equal(["Gotovina", "Platna kartica"], (await service.SearchInvoices(new EsirInvoiceFilters { InvoiceNumber = "-1" })).Single().PaymentTypes.Select(p => p.Name));

        // Reports take only signed fiscal invoices of the whole days asked for.
        Assert.Equal([1u], (await service.GetEsirInvoices(day, day, "kasir1")).Select(i => i.TotalCounter));
        Assert.Empty(await service.GetEsirInvoices(day, day, "someone else"));
        Assert.Equal(4, (await service.GetPeriodicItemsReport(new PeriodicDate { DateFrom = day, DateTo = day.AddDays(1) })).Count);
        Assert.Equal(1200m, await service.GetVoucherRemainingAmount("AAAA1111-BBBB2222-1"));
        Assert.Equal(0m, await service.GetVoucherRemainingAmount("AAAA1111-BBBB2222-9"));

        var overview = await service.GetEsirSaleOverview(new EsirSaleOverviewRequest { DateFrom = day, DateTo = day });
        Assert.Equal([1, 2], overview.Select(o => o.Position));
        Assert.Equal((new DateTime(2025, 1, 15, 23, 59, 0), 20m, "Gotovina, Platna kartica"), (overview[0].Date, overview[0].ItemTax, overview[0].PaymentType));
    }

    private async Task<int> Signed(EsirInvoice invoice, uint counter, string sdcDateTime)
    {
        var id = await _Db.Service.SaveInvoice(invoice, "{}");
        await _Db.Service.UpdateInvoice(id, Answer(counter, sdcDateTime), new SignInvoiceResponse());
        return id;
    }

    private static IssueInvoiceResponse Answer(uint counter, string sdcDateTime) => new()
    {
        RequestedBy = "AAAA1111",
        SignedBy = "BBBB2222",
        SdcDateTime = sdcDateTime,
        TotalCounter = counter,
        TransactionTypeCounter = counter,
        TotalAmount = 1200m,
        City = "Beograd",
        TaxItems = [new SignInvoiceTaxItem { Label = "A", CategoryName = "ECAL", CategoryType = 0, Rate = 20m, Amount = 200m }]
    };

    private static EsirInvoice NewInvoice(string requestId, string externalRequestId, string[] firstLabels) => new()
    {
        RequestId = requestId,
        ExternalRequestId = externalRequestId,
        InvoiceType = InvoiceType.Normal,
        TransactionType = TransactionType.Sale,
        Cashier = "kasir1",
        BuyerId = "10:123456789",
        Created = new DateTime(2025, 1, 15, 9, 0, 0),
        Items =
        [
            new EsirInvoiceItem { Name = "Hleb", Code = "1", Quantity = 2, UnitPrice = 500m, TotalAmount = 1000m,
                Labels = firstLabels.Select(l => new EsirInvoiceItemLabels { Label = l }).ToArray() },
            new EsirInvoiceItem { Name = "Mleko", Code = "2", Quantity = 1, UnitPrice = 200m, TotalAmount = 200m,
                Labels = [new EsirInvoiceItemLabels { Label = "A" }] }
        ],
        Payment =
        [
            new EsirInvoicePayments { PaymentType = PaymentType.Cash, Amount = 1000m },
            new EsirInvoicePayments { PaymentType = PaymentType.Card, Amount = 200m }
        ]
    };
}
