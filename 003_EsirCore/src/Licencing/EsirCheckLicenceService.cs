/*
 * Runs a background loop that, every six hours until the token is cancelled, re-verifies the
 * stored licence key through the licencing service and logs the resulting licence state. It reads
 * the licence info before verification only to get the key. It then reads the info again so the
 * logged state reflects what verification stored. An exception in one pass is logged, and the loop
 * goes on to the next pass.
 */
namespace Esir.Core.Licencing
{
    using Esir.Api;
    using Microsoft.Extensions.Logging;

    internal class EsirCheckLicenceService : IEsirCheckLicenceService
    {
        private readonly ILogger<EsirCheckLicenceService> _Logger;
        private readonly IEsirLicencingService _LicencingService;

        public EsirCheckLicenceService(
            IEsirLicencingService licencingService, 
            ILogger<EsirCheckLicenceService> logger)
        {
            _Logger = logger;
            _LicencingService = licencingService;
        }

        public async Task RunAsync(CancellationToken ct)
        {
            _Logger.LogInformation("Check licence service started");
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var previousInfo = _LicencingService.GetInfo();
                    // Without an assigned key there is nothing to verify, so the pass does nothing
                    // but wait.
                    if (previousInfo != null && !String.IsNullOrEmpty(previousInfo.LicenceKey))
                    {
                        // Fresh up info
                        await _LicencingService.VerifyLicenceAsync(previousInfo.LicenceKey);
                        // Read again after verification because the earlier snapshot may predate
                        // the refresh.
                        var licenceInfo = _LicencingService.GetInfo();
                        // One timestamp feeds every GetState call, so all branches judge the same
                        // instant.
                        DateTime currentTime = DateTime.Now;
                        if (licenceInfo.GetState(currentTime) == EsirLicenceState.Unassigned)
                        {
                            _Logger.LogDebug("Licence not assigned. Please provide valid licence number.");
                        }
                        else if (licenceInfo.GetState(currentTime) == EsirLicenceState.Valid)
                        {
                            _Logger.LogDebug($"Licence is valid until: {licenceInfo.LicenceValidUntil}");
                        }
                        else if (licenceInfo.GetState(currentTime) == EsirLicenceState.ValidAndExpiring)
                        {
                            _Logger.LogDebug($"Licence is expiring, and it will be active until: {licenceInfo.LicenceActiveUntil}");
                        }
                        else
                        {
                            _Logger.LogDebug($"Licence expired on {licenceInfo.LicenceActiveUntil}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.LogError(ex, "Licence check service exception");
                }

                // The delay sits outside the try, so a cancellation during the wait is not handled
                // by the catch above.
                await Task.Delay(TimeSpan.FromHours(6), ct);
            }
            _Logger.LogInformation("Check licence stopped");
        }
    }
}
