namespace Esir.Api;

/// <summary>
/// Kind of signing device: ESDC is the local one (L-PFR), VSDC the virtual one (V-PFR).
/// </summary>
public enum SdcType
{
    ESDC = 0,
    VSDC = 1
}
