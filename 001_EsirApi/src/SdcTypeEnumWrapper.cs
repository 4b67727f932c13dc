/*
 * Maps an SdcType to a short label.
 */
namespace Esir.Api;

public class SdcTypeEnumWrapper
{
    public SdcType SdcTypeEnum { get; set; }

    public SdcTypeEnumWrapper()
    {

    }

    public SdcTypeEnumWrapper(SdcType sdcType)
    {
        SdcTypeEnum = sdcType;
    }

    /// <summary>
    /// Not nullable, so a default-constructed wrapper maps the enum's zero value, throwing
    /// NotSupportedException if that is neither ESDC nor VSDC.
    /// </summary>
    public string SdcTypeText => SdcTypeEnum switch
    {
        SdcType.ESDC => "L-PFR",
        SdcType.VSDC => "V-PFR",
        _ => throw new NotSupportedException(),
    };
}
