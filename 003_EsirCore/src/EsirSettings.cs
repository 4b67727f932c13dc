// Inside Esir.Core, EsirSettings is the stored settings model; the DTO is written Esir.Api.EsirSettings.
global using EsirSettings = Esir.Core.Models.EsirSettings;
using Esir.Api;

namespace Esir.Core.Models;

/// <summary>
/// Property initializers supply defaults for any value a caller leaves out; EsirSettingsService
/// builds one without AutoCashDrawerKickOut or AppendCodeToEsirItemName, so those stay false.
/// </summary>
public class EsirSettings
{
    public string LogPath { get; set; }

    public EsirLogLevel LogLevel { get; set; } = EsirLogLevel.Info;

    public bool FileModeEnabled { get; set; } = false;

    /// <summary>
    /// Defaults to EsirPlus/Input under the system temp path, worked out anew for each instance.
    /// </summary>
    public string InputFolder { get; set; } = Path.Combine(Path.GetTempPath(), "EsirPlus", "Input");

    public string OutputFolder { get; set; } = Path.Combine(Path.GetTempPath(), "EsirPlus", "Output");

    public int FileProcessingInterval { get; set; } = 2;
    public string SdcServiceHost { get; set; } = "localhost";

    public int SdcServicePort { get; set; } = 7500;
    public SdcType SdcType { get; set; } = SdcType.ESDC;
    /// <summary>
    /// Used whole as the device base URL whenever SdcType is not ESDC.
    /// </summary>
    public string VsdcServiceUrl { get; set; }

    /// <summary>
    /// Sent as the PAC header on every VSDC request.
    /// </summary>
    public string VsdcPac { get; set; }
    /// <summary>
    /// Thumbprint that SdcHttpClientFactory uses to load the client certificate for VSDC.
    /// </summary>
    public string VsdcCertificateThumb { get; set; }
    public int Port { get; set; } = 7550;

    public string PrintingServiceHost { get; set; } = "localhost";
    public int PrintingServicePort { get; set; } = 7560;

    public PrinterType PrinterType { get; set; }
    public string PrinterName { get; set; }
    public string TextAfter { get; set; }
    public string TextBefore { get; set; }
    public bool UseTemplate { get; set; }

    /// <summary>
    /// Turn on automatic cash registry kick out after fiscalize receipt
    /// </summary>
    public bool AutoCashDrawerKickOut { get; set; }

    public bool AppendCodeToEsirItemName { get; set; } = false;
}
