/*
 * Builds a status snapshot that combines the SDC status, the licence information and the running
 * application's version. A failed SDC call is logged and reported as an unavailable SDC instead of
 * failing the whole status request.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core.Licencing;

namespace Esir.Core;

public class EsirStatusService : IEsirStatusService
{
    private readonly ISdcApiCalls _SdcApiCalls;
    private readonly IEsirLicencingService _EsirLicencingService;
    private readonly ILogger<EsirStatusService> _Logger;
    private string revision;
    private string version;

    public EsirStatusService(
        ILogger<EsirStatusService> logger
        , ISdcApiCalls sdcApiCalls
        , IEsirLicencingService esirLicencingService)
    {
        _Logger = logger;
        _SdcApiCalls = sdcApiCalls;
        _EsirLicencingService = esirLicencingService;

        var version = Assembly.GetEntryAssembly().GetName().Version;

        this.version = $"{version.Major}.{version.Minor}";
        this.revision = $"{version.Build}";
    }

    public async Task<EsirStatus> GetStatus()
    {
        GetStatusResponse? sdcStatus = null;
        try
        {
            sdcStatus = await _SdcApiCalls.GetStatus();
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex, "SDC not available");
        }

        // Licence data is read even when the SDC is unreachable, and its state is judged against
        // the local clock.
        EsirLicenceInfo licInfo = _EsirLicencingService.GetInfo();

        // With no SDC status, IsSdcAvailable and IsPinRequired are false and the invoice number
        // and card serial stay null.
        return new EsirStatus
        {
            SoftwareVersion = version,
            SoftwareVersionRevision = revision,
            IsPinRequired = sdcStatus?.IsPinRequired ?? false,
            LastInvoiceNumber = sdcStatus?.LastInvoiceNumber,
            CardSerialNumber = sdcStatus?.Uid,
            IsSdcAvailable = sdcStatus != null,
            LicenceActiveUntil = licInfo.LicenceActiveUntil,
            LicenceKey = licInfo.LicenceKey,
            LicenceSerialNumber = licInfo.LicenceSerialNumber,
            LicenceState = licInfo.GetState(DateTime.Now),
            LicenceValidUntil = licInfo.LicenceValidUntil,
            EsirNumber = EsirInfo.EsirNumber
        };
    }
}
