using Bunit;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Client;
using Esir.Client.Pages;
using Esir.Client.Pages.Reports;
using Esir.Tests.Core;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;

namespace Esir.Tests.Pages;

/// <summary>
/// Client pages on plain input: a failing report request, and the test page's file import.
/// </summary>
public class ClientPagesFindsTests
{
    private static IRenderedComponent<MudSnackbarProvider> Services(BunitContext context, IEsirApiCalls api)
    {
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMudServices();
        context.Services.AddSingleton(api);
        context.Render<MudPopoverProvider>();
        return context.Render<MudSnackbarProvider>();
    }

    [Fact]
    public async Task AFailedDetailedReportShowsTheErrorAndLetsTheUserTryAgain()
    {
        await using var context = new BunitContext();
        var snackbar = Services(context, Fake<IEsirApiCalls>.With(
            ("GetDailyDetailedReport", _ => Task.FromException<EsirInvoiceDetailedReport>(new HttpRequestException("Server nije dostupan")))));
        var page = context.Render<DetailedReport>();

        page.FindAll("button").Single(b => b.TextContent.Contains("Prikaži")).Click();

        snackbar.WaitForAssertion(() => Assert.Contains("Server nije dostupan", snackbar.Markup));
        page.WaitForAssertion(() => Assert.False(page.FindAll("button").Single(b => b.TextContent.Contains("Prikaži")).HasAttribute("disabled")));
        Assert.Empty(page.FindAll(".spinner"));
    }

    private static (IRenderedComponent<MudSnackbarProvider>, IRenderedComponent<InputFile>) TestPage(BunitContext context, Func<object?[], object?> import)
    {
        var snackbar = Services(context, Fake<IEsirApiCalls>.With(("ImportExcel", import)));
        return (snackbar, context.Render<TestPage>().FindComponent<InputFile>());
    }

    private static InputFileContent Xls(string name) => InputFileContent.CreateFromText("Sifra;Naziv\n1;Hleb\n", name, contentType: "application/vnd.ms-excel");

    [Fact]
    public async Task TheTestPageImportsTheFirstOfSeveralSelectedFiles()
    {
        await using var context = new BunitContext();
        var imported = new List<FileChunk>();
        var (_, input) = TestPage(context, a => { imported.Add((FileChunk)a[0]!); return Task.CompletedTask; });

        input.UploadFiles(Xls("a.xls"), Xls("b.xls"));

        input.WaitForAssertion(() => Assert.Equal("Sifra;Naziv\n1;Hleb\n", System.Text.Encoding.UTF8.GetString(imported.Single().Data!)));
    }

    [Fact]
    public async Task AFailedImportOnTheTestPageShowsTheError()
    {
        await using var context = new BunitContext();
        var (snackbar, input) = TestPage(context, _ => Task.FromException(new HttpRequestException("Uvoz nije uspeo")));

        input.UploadFiles(Xls("a.xls"));

        snackbar.WaitForAssertion(() => Assert.Contains("Uvoz nije uspeo", snackbar.Markup));
    }
}
