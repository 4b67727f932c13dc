/*
 * Asynchronous, typed get, set and remove of values stored under string keys.
 */
namespace Esir.Client.Services;

public interface ILocalStorageService
{
    Task<T?> GetItem<T>(string key);
    Task SetItem<T>(string key, T value);
    Task RemoveItem(string key);
}
