using Bunit;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Api.User;
using Esir.Client;
using Esir.Client.Components;
using Esir.Client.Models;
using Esir.Client.Pages;
using Esir.Client.Services;
using Esir.Tests.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace Esir.Tests.Pages;

/// <summary>
/// The invoice list, the issue page, its item entry and its payment dialog, rendered with faked
/// API answers.
/// </summary>
public class InvoicePagesFindsTests : IAsyncLifetime
{
    private readonly BunitContext _Context = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _Context.DisposeAsync();

    private IRenderedComponent<MudDialogProvider> Start(params (string Method, Func<object?[], object?> Answer)[] answers)
    {
        _Context.JSInterop.Mode = JSRuntimeMode.Loose;
        _Context.Services.AddMudServices();
        _Context.Services.AddSingleton(Fake<IEsirApiCalls>.With(answers));
        _Context.Services.AddSingleton(Fake<ISessionStorageService>.With(("GetItem", _ => Task.FromResult<InvoiceFilterState?>(null)), ("SetItem", _ => Task.CompletedTask)));
        _Context.Services.AddSingleton(Fake<ISdcStatusService>.With(("get_Attention", _ => true)));
        _Context.Services.AddSingleton(Fake<IAuthenticationService>.With(("get_AppUser", _ => new AppUser { UserName = "admin", OperatorCode = "K1" })));
        _Context.Render<MudPopoverProvider>();
        return _Context.Render<MudDialogProvider>();
    }

    private IEnumerable<string> Shown => _Context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    private static void Answer<TDialog>(IRenderedComponent<MudDialogProvider> provider, DialogResult result) where TDialog : IComponent
    {
        provider.WaitForAssertion(() => Assert.Single(provider.FindComponents<TDialog>()));
        var dialog = provider.FindComponents<MudDialogInstance>().Single(d => d.FindComponents<TDialog>().Any());
        provider.InvokeAsync(() => dialog.Instance.Close(result));
    }

    private static EsirInvoiceView Signed(InvoiceType type = InvoiceType.Normal) => new()
    {
        Id = 7, RequestedBy = "AB12CD34", SignedBy = "EF56GH78", TotalCounter = 5, InvoiceType = type, TransactionType = TransactionType.Sale,
        SdcDateTime = "2026-01-05T10:00:00", TotalAmount = 36, Cashier = "K1"
    };

    [Fact]
    public void APickerOpenedWithoutInvoiceTypesListsTheInvoicesFound()
    {
        Start(("SearchInvoices", _ => Task.FromResult(new List<EsirInvoiceView> { Signed(InvoiceType.Advance) })));

        var page = _Context.Render<Invoices>(p => p.Add(x => x.Lookup, true));

        page.WaitForAssertion(() => Assert.Contains("AB12CD34-EF56GH78-5", page.Markup));
    }

    [Fact]
    public void AFailedSearchOnEnterIsShownAndKeepsTheFilters()
    {
        var searches = 0;
        Start(("SearchInvoices", _ => searches++ == 0 ? Task.FromResult(new List<EsirInvoiceView>()) : Task.FromException<List<EsirInvoiceView>>(new HttpRequestException("Server nije dostupan"))));
        var page = _Context.Render<Invoices>();

        page.WaitForAssertion(() => page.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == "Broj računa").Find("input").KeyUp(new KeyboardEventArgs { Code = "Enter" }));

        page.WaitForAssertion(() => Assert.Contains("Server nije dostupan", Shown));
        Assert.Single(page.FindComponents<MudTable<EsirInvoiceView>>());
    }

    [Fact]
    public void AFailedPrintIsShownAndFreesThePrintButtons()
    {
        Start(("SearchInvoices", _ => Task.FromResult(new List<EsirInvoiceView> { Signed() })),
            ("PrintInvoice", _ => Task.Run(async () => { await Task.Delay(50); throw new HttpRequestException("Štampač nije dostupan"); })));
        var page = _Context.Render<Invoices>();
        var print = () => page.FindAll("tbody tr button")[2];

        print().Click();

        page.WaitForAssertion(() => Assert.Contains("Štampač nije dostupan", Shown));
        page.WaitForAssertion(() => Assert.False(print().HasAttribute("disabled")));
    }

    [Fact]
    public void ACopyKeepsEveryPaymentOfARepeatedPaymentType()
    {
        var issued = new List<IssueInvoiceRequest>();
        var provider = Start(("SearchInvoices", _ => Task.FromResult(new List<EsirInvoiceView> { Signed() })),
            ("GetInvoiceItems", _ => Task.FromResult(new List<EsirItemGrid> { new() { Code = "1001", Name = "Hleb", Quantity = 1, UnitPrice = 36, Labels = ["A"] } })),
            ("GetPaymentTypesById", _ => Task.FromResult(new List<IssuePaymentTypesGrid> { new() { PaymentType = 1, Amount = 10 }, new() { PaymentType = 2, Amount = 20 }, new() { PaymentType = 1, Amount = 5 }, new() { PaymentType = 3, Amount = 1 } })),
            ("IssueInvoice", a => { issued.Add((IssueInvoiceRequest)a[0]!); return Task.FromResult(new IssueInvoiceResponse { VerificationUrl = "v" }); }));
        var page = _Context.Render<Invoices>();

        page.FindAll("tbody tr button")[1].Click();
        provider.WaitForElement("button:contains('Kopiraj')");
        provider.FindAll("button").Single(b => b.TextContent == "Kopiraj").Click();

        page.WaitForAssertion(() => Assert.Equal([(PaymentType.Cash, 15m), (PaymentType.Card, 20m), (PaymentType.Check, 1m)], issued.Single().Payment!.Select(p => (p.PaymentType, p.Amount))));
    }

    private (string, Func<object?[], object?>)[] IssuePageAnswers(params (string Method, Func<object?[], object?> Answer)[] more) =>
    [
        ("GetSettings", _ => Task.FromResult(new EsirSettings())),
        ("GetAndSaveTaxRates", _ => Task.FromResult<TaxRateGroup[]?>([new TaxRateGroup { TaxCategories = [] }])),
        ("GetEsirItems", _ => Task.FromResult(new List<EsirItemGrid> { new() { Gtin = "860", Code = "1001", Name = "Hleb", CodeName = "1001 Hleb", UnitPrice = 60, Labels = ["A"] } })),
        .. more
    ];

    [Fact]
    public void TheIssuePageLoadsWithoutSettingsAndWithoutTaxRates()
    {
        Start(("GetSettings", _ => Task.FromResult<EsirSettings>(null!)), ("GetAndSaveTaxRates", _ => Task.FromResult<TaxRateGroup[]?>([])),
            ("GetEsirItems", _ => Task.FromResult(new List<EsirItemGrid>())));

        var page = _Context.Render<IssueInvoice>();

        Assert.Contains("Za naplatu", page.Markup);
    }

    [Fact]
    public void AFailedStatusCallIsShownAndFreesTheChargeButton()
    {
        Start(IssuePageAnswers(("GetStatus", _ => Task.FromException<EsirStatus>(new HttpRequestException("Server nije dostupan")))));
        var page = _Context.Render<IssueInvoice>();
        var charge = () => page.FindAll("button").Single(b => b.TextContent.StartsWith("Za naplatu"));

        page.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == "Bar kod").Find("input").Change("860");
        page.WaitForAssertion(() => Assert.Contains("Hleb (A)", page.Markup));
        charge().Click();

        page.WaitForAssertion(() => Assert.Contains("Server nije dostupan", Shown));
        Assert.False(charge().HasAttribute("disabled"));
    }

    [Fact]
    public void ANewRefundReferenceWithoutAnIdLoadsNoEarlierReceipt()
    {
        var loaded = new List<int>();
        var provider = Start(IssuePageAnswers(("GetEsirInvoice", a =>
        {
            loaded.Add((int)a[0]!);
            return Task.FromResult<EsirInvoicePreview?>(new EsirInvoicePreview { TotalAmount = 120, GridItems = [new() { Code = "1001", Name = "Hleb", Quantity = 2, UnitPrice = 60, Labels = ["A"] }], PaymentMethods = [new() { PaymentType = 1, Amount = 120 }] });
        })));
        var page = _Context.Render<IssueInvoice>();
        var refund = DialogResult.Ok(new ChoosenInvoiceType { InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Refund, ButtonText = "Promet refundacija" });
        InvoiceReferenceData Reference(string number, int? id) => new() { InvoiceNumber = number, DocumentDateTime = new DateTime(2026, 1, 5, 10, 0, 0), RefInvoiceId = id };

        foreach (var (number, id) in new[] { ("AB12CD34-EF56GH78-5", (int?)7), ("AB12CD34-EF56GH78-6", null) })
        {
            page.FindAll("button").First(b => b.TextContent.Contains("PROMET")).Click();
            Answer<ChooseInvoiceType>(provider, refund);
            Answer<AddReference>(provider, DialogResult.Ok(Reference(number, id)));
            Answer<BuyerInfo>(provider, DialogResult.Cancel());
            page.WaitForAssertion(() => Assert.Contains(number, page.Markup));
        }

        Assert.Equal([7], loaded);
    }

    [Fact]
    public void EditingAScannedLineLeavesTheCatalogArticleAsItWas()
    {
        var grid = new List<EsirItemGrid>();
        var bread = new EsirItemGrid { Gtin = "860", Code = "1001", Name = "Hleb", CodeName = "1001 Hleb", UnitPrice = 60, Labels = ["A"] };
        Start(("GetEsirItems", _ => Task.FromResult(new List<EsirItemGrid> { bread })));
        var lookup = _Context.Render<ItemLookupComponent>(p => p.Add(x => x.OnGridItemsChange, items => grid = items));
        var scan = () => lookup.FindComponents<MudTextField<string>>().Single(f => f.Instance.Label == "Bar kod").Find("input").Change("860");

        scan();
        lookup.WaitForAssertion(() => Assert.Single(lookup.FindAll("tbody tr")));
        lookup.Find("tbody tr").Click();
        lookup.FindComponents<MudNumericField<decimal>>().Single(f => f.Instance.Label == "Cena").Find("input").Change("80");
        lookup.FindAll("button").Single(b => b.TextContent == "Izmeni").Click();
        scan();

        lookup.WaitForAssertion(() => Assert.Equal([(80m, 1m), (60m, 1m)], grid.Select(i => (i.UnitPrice, i.Quantity))));
    }

    [Fact]
    public void AClearedPaymentFieldLeavesTheWholeTotalInCash()
    {
        var payments = new List<SignInvoicePayment>();
        var provider = Start(("GetAllPaymentTypes", _ => Task.FromResult(new List<EsirPaymentType> { new() { Id = 1, FiskalId = 1, Name = "Gotovina" }, new() { Id = 2, FiskalId = 2, Name = "Kartica" } })));
        provider.InvokeAsync(() => _Context.Services.GetRequiredService<IDialogService>().ShowAsync<ChoosePaymentType>("", new DialogParameters { ["Total"] = 100m, ["PaymentMethods"] = payments }));
        provider.WaitForElement("input");

        var cash = () => provider.FindComponents<MudNumericField<decimal?>>().First().Find("input");

        cash().Input("50");
        cash().Input("");
        provider.InvokeAsync(() => provider.FindComponent<CustomDialog>().Instance.OnAddEvent.InvokeAsync());

        provider.WaitForAssertion(() => Assert.Equal([(PaymentType.Cash, 100m)], payments.Select(p => (p.PaymentType, p.Amount))));
    }
}
