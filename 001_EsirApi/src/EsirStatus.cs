namespace Esir.Api;

/// <summary>
/// Holds an information on status of the VSDC/SDC card reader.
/// </summary>
public class EsirStatus
{
    /// <summary>
    /// Is VSDC/SDC available.
    /// </summary>
    public bool IsSdcAvailable { get; set; }

    /// <summary>
    /// Last external invoice number placed in database.
    /// </summary>
    public string? LastInvoiceNumber { get; set; }

    /// <summary>
    /// Is pin required to open the reader connection
    /// </summary>
    public bool IsPinRequired { get; set; }

    /// <summary>
    /// Card serial number.
    /// </summary>
    public string? CardSerialNumber { get; set; }

    /// <summary>
    /// Licence serial number.
    /// </summary>
    public string? LicenceSerialNumber { get; set; }

    /// <summary>
    /// Licence key.
    /// </summary>
    public string? LicenceKey { get; set; }

    /// <summary>
    /// Licence valid until date.
    /// </summary>
    public DateTime? LicenceValidUntil { get; set; }

    /// <summary>
    /// Licence active until date.
    /// </summary>
    public DateTime? LicenceActiveUntil { get; set; }

    /// <summary>
    /// ESIR number.
    /// </summary>
    public string? EsirNumber { get; set; }

    /// <summary>
    /// State of the license.
    /// </summary>
    public EsirLicenceState LicenceState { get; set; }

    /// <summary>
    /// Version of the software running on the card reader
    /// </summary>
    public string? SoftwareVersion { get; set; }

    /// <summary>
    /// Software revision number running on the card reader
    /// (build number in vsdc-api.yaml naming)
    /// </summary>
    public string? SoftwareVersionRevision { get; set; }
}
