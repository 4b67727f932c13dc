using Esir.Api;

namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// The one stored settings row: every field of the stored settings model except DBPath, which lives
/// in appsettings.json.
/// </summary>
public class EsirSettings
{
    public int Id { get; set; }

    public string? LogPath { get; set; }

    public EsirLogLevel LogLevel { get; set; }

    public bool FileModeEnabled { get; set; }

    public string? InputFolder { get; set; }

    public string? OutputFolder { get; set; }

    public int FileProcessingInterval { get; set; }

    public string? SdcServiceHost { get; set; }

    public int SdcServicePort { get; set; }

    public SdcType SdcType { get; set; }

    public string? VsdcServiceUrl { get; set; }

    public string? VsdcPac { get; set; }

    public string? VsdcCertificateThumb { get; set; }

    public int Port { get; set; }

    public string? PrintingServiceHost { get; set; }

    public int PrintingServicePort { get; set; }

    public PrinterType PrinterType { get; set; }

    public string? PrinterName { get; set; }

    public string? TextAfter { get; set; }

    public string? TextBefore { get; set; }

    public bool UseTemplate { get; set; }

    public bool AutoCashDrawerKickOut { get; set; }

    public bool AppendCodeToEsirItemName { get; set; }
}
