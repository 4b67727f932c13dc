/*
 * Declares licence setup, verification by licence number and synchronous access to the current
 * licence info.
 */
using Esir.Core.Licencing;
using System.Threading.Tasks;

namespace Esir.Core.Licencing;

public interface IEsirLicencingService
{
    Task InitializeAsync();

    Task VerifyLicenceAsync(string licenceNumber);

    EsirLicenceInfo GetInfo();
}
