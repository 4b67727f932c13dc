/*
 * Adds only the store name "sessionStorage", which it passes with the JS runtime to
 * BrowserStorageService.
 */
using Microsoft.JSInterop;

namespace Esir.Client.Services;

public class SessionStorageService : BrowserStorageService, ISessionStorageService
{
    public SessionStorageService(IJSRuntime jsRuntime) : base(jsRuntime, "sessionStorage")
    {
    }
}
