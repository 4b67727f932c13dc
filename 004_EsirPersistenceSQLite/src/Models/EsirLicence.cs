namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// The one stored licence row; the dates are kept as given, with no time zone conversion.
/// </summary>
public class EsirLicence
{
    public int Id { get; set; }

    public string? LicenceKey { get; set; }

    public string? LicenceSerialNumber { get; set; }

    public string? LicenceDeviceId { get; set; }

    public DateTime? LicenceActiveUntil { get; set; }

    public DateTime? LicenceValidUntil { get; set; }

    public string? ServerSignature { get; set; }
}
