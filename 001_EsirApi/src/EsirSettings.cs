namespace Esir.Api;

/// <summary>
/// Defaults apply when a value is not supplied: application port 7550, SDC service at
/// localhost:7500, Debug logging and a 2-second file processing interval. InputFolder and
/// OutputFolder resolve under the temp path when the object is created, e.g.
/// &lt;temp&gt;/EsirPlus/Input. PrintingServicePort has no default and stays 0 until set; DBPath
/// and LogPath stay null.
/// </summary>
public class EsirSettings
{
    /// <summary>
    /// The Port of the application.
    /// </summary>
    public int Port { get; set; } = 7550;

    /// <summary>
    /// Hostname of the SDC service.
    /// </summary>
    public string? SdcServiceHost { get; set; } = "localhost";

    /// <summary>
    /// Port of the SDC service.
    /// </summary>
    public int SdcServicePort { get; set; } = 7500;

    /// <summary>
    /// The LogLevel.
    /// </summary>
    public EsirLogLevel LogLevel { get; set; } = EsirLogLevel.Debug;

    /// <summary>
    /// The 'ESIR Plus' database path.
    /// </summary>
    public string? DBPath { get; set; }


    /// <summary>
    /// The 'ESIR Plus' logs path.
    /// </summary>
    public string? LogPath { get; set; }

    /// <summary>
    /// Is file mode enabled?
    /// </summary>
    public bool FileModeEnabled { get; set; }

    /// <summary>
    /// Folder where are input files stored.
    /// </summary>
    public string InputFolder { get; set; } = Path.Combine(Path.GetTempPath(), "EsirPlus", "Input");

    /// <summary>
    /// Folder where are output files stored.
    /// </summary>
    public string OutputFolder { get; set; } = Path.Combine(Path.GetTempPath(), "EsirPlus", "Output");

    /// <summary>
    /// Sleep default 'in' interval in seconds.
    /// </summary>
    public int FileProcessingInterval { get; set; } = 2;

    /// <summary>
    /// Type of the card reader - SDC
    /// </summary>
    public SdcType SdcType { get; set; }

    /// <summary>
    /// Url of the VSDC service.
    /// </summary>
    public string? VsdcServiceUrl { get; set; }

    /// <summary>
    /// Pac - personalization code.
    /// </summary>
    public string? VsdcPac { get; set; }

    /// <summary>
    /// Thumbprint of the vsdc certificate.
    /// </summary>
    public string? VsdcCertificateThumb { get; set; }

    /// <summary>
    /// Printing service hostname.
    /// </summary>
    public string? PrintingServiceHost { get; set; }

    /// <summary>
    /// Printing service port.
    /// </summary>
    public int PrintingServicePort { get; set; }

    /// <summary>
    /// Printer type.
    /// </summary>
    public PrinterType PrinterType { get; set; }

    /// <summary>
    /// Name of the printer.
    /// </summary>
    public string? PrinterName { get; set; }

    /// <summary>
    /// Text that is printed after every ticket.
    /// </summary>
    public string? TextAfter { get; set; }

    /// <summary>
    /// Text that is printed before every ticket.
    /// </summary>
    public string? TextBefore { get; set; }

    /// <summary>
    /// Is customized (custom) report template enabled?
    /// </summary>
    public bool UseTemplate { get; set; }


    /// <summary>
    /// Open cashdrawer automatically (?)
    /// </summary>
    public bool AutoCashDrawerKickOut { get; set;}

    /// <summary>
    /// Append code to *name* of the item that will be send to the VSDC so that
    /// items with different code can end up in a same group. If this is set to
    /// false code will not be apend to name and items will end up as different groups
    /// on the report.
    /// </summary>
    public bool AppendCodeToEsirItemName { get; set; }
}

/// <summary>
/// Log level - CardReader.
/// </summary>
public enum EsirLogLevel
{
    /// <summary>
    /// Numeric values follow declaration order, Error 0, Info 1, Debug 2; reordering changes what a
    /// stored number means.
    /// </summary>
    Error,
    Info,
    Debug
}
