/*
 * Adds only the store name "localStorage", which it passes with the JS runtime to
 * BrowserStorageService.
 */
using Microsoft.JSInterop;

namespace Esir.Client.Services;

public class LocalStorageService : BrowserStorageService, ILocalStorageService
{
    public LocalStorageService(IJSRuntime jsRuntime) : base(jsRuntime, "localStorage")
    {
    }
}
