/*
 * Keeps the device settings read from persistence in memory and saves edits from the API settings
 * object. UpdateSettingsAsync splits that object: the database path goes to the app settings file
 * and the rest to persistence. It then changes the server log level and reloads the cached copy
 * from storage.
 */
using Esir.Api;

namespace Esir.Core;

public class EsirSettingsService : IEsirSettingsService
{
    private readonly IEsirPersistenceService _PersistenceService;
    private readonly IEsirAppSettingsService _AppSettingsService;
    private readonly IEsirLoggingControllerService _EsirLoggingControllerService;
    /// <summary>
    /// Null until RefreshSettingsAsync has run once, so GetSettings returns null before then.
    /// </summary>
    private EsirSettings _Settings;

    public EsirSettingsService(IEsirPersistenceService sdcPersistenceService, IEsirAppSettingsService esirAppSettingsService,
        IEsirLoggingControllerService esirLoggingControllerService)
    {
        _PersistenceService = sdcPersistenceService;
        _AppSettingsService = esirAppSettingsService;
        _EsirLoggingControllerService = esirLoggingControllerService;
    }
    public EsirSettings GetSettings()
    {
        return _Settings;
    }

    public async Task RefreshSettingsAsync()
    {
        _Settings = await _PersistenceService.GetSettingsAsync();
    }

    public async Task UpdateSettingsAsync(Esir.Api.EsirSettings settings)
    {

        EsirAppSettings appSettings = new() { DBPath = settings.DBPath };
        // This raises SettingsChanged before the persisted settings below are written, so handlers
        // that call GetSettings still see the old values.
        _AppSettingsService.UpdateSettings(appSettings);

        // Built fresh, so fields not copied here, such as AutoCashDrawerKickOut and
        // AppendCodeToEsirItemName, are stored with their false defaults.
        EsirSettings dbSettings = new()
        {
            FileModeEnabled = settings.FileModeEnabled,
            SdcServicePort = settings.SdcServicePort,
            PrintingServicePort = settings.PrintingServicePort,
            PrintingServiceHost = settings.PrintingServiceHost,
            FileProcessingInterval = settings.FileProcessingInterval,
            InputFolder = settings.InputFolder,
            OutputFolder = settings.OutputFolder,
            LogLevel = settings.LogLevel,
            LogPath = settings.LogPath,
            Port = settings.Port,
            SdcServiceHost = settings.SdcServiceHost,
            SdcType = settings.SdcType,
            VsdcPac = settings.VsdcPac,
            VsdcServiceUrl = settings.VsdcServiceUrl,
            VsdcCertificateThumb = settings.VsdcCertificateThumb,
            PrinterName = settings.PrinterName,
            PrinterType = settings.PrinterType,
            TextAfter = settings.TextAfter,
            TextBefore = settings.TextBefore,
            UseTemplate = settings.UseTemplate
        };
        await _PersistenceService.UpdateSettings(dbSettings);
        _EsirLoggingControllerService.UpdateServerLogLevel(settings.LogLevel);
        // Reloads from persistence so GetSettings returns what was stored.
        await RefreshSettingsAsync();
    }
}
