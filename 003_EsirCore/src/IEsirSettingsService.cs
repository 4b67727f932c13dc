/*
 * Returns settings synchronously and offers async calls to refresh and to update them.
 */
using Esir.Api;
using System.Threading.Tasks;

namespace Esir.Core;

public interface IEsirSettingsService
{
    EsirSettings GetSettings();

    Task RefreshSettingsAsync();

    Task UpdateSettingsAsync(Esir.Api.EsirSettings settings);
}
