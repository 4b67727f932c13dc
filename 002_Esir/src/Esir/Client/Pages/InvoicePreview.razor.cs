/*
 * Loads an invoice print record for the route Id through the injected API calls and shows it as an
 * authorized preview page. If nothing comes back, it shows a snackbar notice and navigates to the
 * root path; otherwise it turns the record's verification URL into a QR code image data URL and
 * re-renders. Print hands off to a JavaScript function.
 */
using Esir.Api;
using Esir.Client.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace Esir.Client.Pages;

[Authorize]
[Route("/preview/{Id:int}")]
public partial class InvoicePreview
{
    private EsirInvoicePrint? _EsirInvoicePrint;
    /// <summary>
    /// Stays null when the invoice has no verification URL.
    /// </summary>
    private string? _ImageDataURL;

    [Parameter]
    public int Id { get; set; }

    protected override async void OnInitialized()
    {
        _EsirInvoicePrint = await ApiCalls.GetEsirInvoicePrint(Id);

        if (_EsirInvoicePrint == null)
        {
            Snackbar.Add("Račun nije pronađen", Severity.Info);
            NavigationManager.NavigateTo("/");
            return;
        }

        GenerateImageDataUrl();
        // Re-render here, since the data arrives after the awaited call.
        StateHasChanged();
    }

    private void GenerateImageDataUrl()
    {
        // The null-forgiving operator holds because the only caller runs after the null check.
        if (_EsirInvoicePrint!.VerificationUrl != null)
        {
            var qrCodeRaw = EsirQrCodeGeneratorService.CreateQRCode(_EsirInvoicePrint.VerificationUrl);
            _ImageDataURL = EsirQrCodeGeneratorService.ConvertToImageUrl(qrCodeRaw);
        }
    }

    private async Task Print()
    {
        // Needs a global JavaScript function named printInvoke.
        await JsRunTIme.InvokeVoidAsync("printInvoke");
    }

    #region Dependency Injection
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IEsirQrCodeGeneratorService EsirQrCodeGeneratorService { get; set; } = null!;

    [Inject]
    private IJSRuntime JsRunTIme { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private IEsirApiCalls ApiCalls { get; set; } = null!;
    #endregion
}
