namespace Esir.Api;

/// <summary>
/// State of the licence. Unassigned, ValidAndExpiring, ACTIVE and EXPIRED are other names of the
/// states above them.
/// </summary>
public enum EsirLicenceState
{
    NotAssigned = 0,
    Valid = 1,
    Expiring = 2,
    Expired = 3,
    Invalid = 4,
    Unknown = 5,
    Unassigned = NotAssigned,
    ValidAndExpiring = Expiring,
    ACTIVE = Valid,
    EXPIRED = Expired
}
