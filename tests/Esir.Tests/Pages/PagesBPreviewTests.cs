using Bunit;
using Esir.Api;
using Esir.Client;
using Esir.Client.Pages;
using Esir.Client.Services;
using Esir.Tests.Core;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace Esir.Tests.Pages;

/// <summary>
/// The invoice preview page, rendered with the invoice the API gives.
/// </summary>
public class PagesBPreviewTests : BunitContext
{
    [Fact]
    public void ThePrintButtonPrintsThePage()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddSingleton(Fake<IEsirApiCalls>.With(("GetEsirInvoicePrint", _ => Task.FromResult<EsirInvoicePrint?>(new EsirInvoicePrint { Title = "PROMET - PRODAJA" }))));
        Services.AddSingleton<IEsirQrCodeGeneratorService, EsirQrCodeGeneratorService>();

        var preview = Render<InvoicePreview>(parameters => parameters.Add(p => p.Id, 7));
        preview.FindAll("button")[1].Click();

        JSInterop.VerifyInvoke("printInvoke");
    }
}
