using System.Text.Json;
using Microsoft.JSInterop;

namespace Esir.Client.Services;

/// <summary>
/// Keeps values as JSON text in one of the browser's storages (localStorage or sessionStorage).
/// A missing key reads as default.
/// </summary>
public abstract class BrowserStorageService
{
    private readonly IJSRuntime _JsRuntime;
    private readonly string _Storage;

    protected BrowserStorageService(IJSRuntime jsRuntime, string storage)
    {
        _JsRuntime = jsRuntime;
        _Storage = storage;
    }

    public async Task<T?> GetItem<T>(string key)
    {
        var json = await _JsRuntime.InvokeAsync<string?>($"{_Storage}.getItem", key);
        return json == null ? default : JsonSerializer.Deserialize<T>(json);
    }

    public async Task SetItem<T>(string key, T value)
        => await _JsRuntime.InvokeVoidAsync($"{_Storage}.setItem", key, JsonSerializer.Serialize(value));

    public async Task RemoveItem(string key)
        => await _JsRuntime.InvokeVoidAsync($"{_Storage}.removeItem", key);
}
