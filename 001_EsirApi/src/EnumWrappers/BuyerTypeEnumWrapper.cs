/*
 * Turns one buyer id kind into its numeric code and its text. Both properties switch on the same
 * BuyerType each time they are read, so changing it after construction changes both results
 * together. A null kind reads as code 0 and empty text. A value outside the enum, such as
 * (BuyerTypeEnum)99, throws NotSupportedException when a property is read, not at construction.
 */
namespace Esir.Api.EnumWrappers;

/// <summary>
/// Maps BuyerTypeEnum to its code and text, the same ones as Esir.Core.BuyerTypeId.
/// </summary>
public class BuyerTypeEnumWrapper
{
    /// <summary>
    /// Nullable and settable even though the constructor takes a non-null kind, so the null cases
    /// below are reached only when null is assigned later.
    /// </summary>
    public BuyerTypeEnum? BuyerType { get; set; }

    public BuyerTypeEnumWrapper(BuyerTypeEnum buyerType)
    {
        BuyerType = buyerType;
    }

    public string BuyerTypeEnumText => BuyerType switch
    {
        null => string.Empty,
        BuyerTypeEnum.PIB_Kupca => "PIB Kupca",
        BuyerTypeEnum.JMBG => "JMBG",
        BuyerTypeEnum.PIB_i_JBKJS => "PIB i JBKJS",
        BuyerTypeEnum.Broj_licne_karte => "Broj lične karte",
        BuyerTypeEnum.Broj_izbeglicke_legitimacije => "Broj izbegličke legitimacije",
        BuyerTypeEnum.EBS => "EBS",
        BuyerTypeEnum.Broj_pasosa => "Broj pasoša",
        BuyerTypeEnum.Broj_pasosa_strano_lice => "Broj pasoša - strano lice",
        BuyerTypeEnum.Broj_diplomatske_legitimacije => "Broj Diplomatske legitimacije/LK",
        BuyerTypeEnum.Broj_licne_karte_MKD => "Broj lične karte MKD",
        BuyerTypeEnum.Broj_licne_karte_MNE => "Broj lične karte MNE",
        BuyerTypeEnum.Broj_licne_karte_ALB => "Broj lične karte ALB",
        BuyerTypeEnum.Broj_licne_karte_BIH => "Broj lične karte BIH",
        BuyerTypeEnum.Broj_licne_karte_po_Odluci => "Broj lične karte po Odluci",
        BuyerTypeEnum.Poreski_ID_iz_strane_drzave => "Poreski ID iz strane države (TIN)",
        _ => throw new NotSupportedException(),
    };

    /// <summary>
    /// The code is not the member's position. Broj_licne_karte is the fourth member, position 3,
    /// yet maps to 20, and Broj_pasosa_strano_lice at position 7 maps to 30, so casting the enum to
    /// int gives the wrong code.
    /// </summary>
    public int BuyerTypeEnumValue => BuyerType switch
    {
        null => 0,
        BuyerTypeEnum.PIB_Kupca => 10,
        BuyerTypeEnum.JMBG => 11,
        BuyerTypeEnum.PIB_i_JBKJS => 12,
        BuyerTypeEnum.Broj_licne_karte => 20,
        BuyerTypeEnum.Broj_izbeglicke_legitimacije => 21,
        BuyerTypeEnum.EBS => 22,
        BuyerTypeEnum.Broj_pasosa => 23,
        BuyerTypeEnum.Broj_pasosa_strano_lice => 30,
        BuyerTypeEnum.Broj_diplomatske_legitimacije => 31,
        BuyerTypeEnum.Broj_licne_karte_MKD => 32,
        BuyerTypeEnum.Broj_licne_karte_MNE => 33,
        BuyerTypeEnum.Broj_licne_karte_ALB => 34,
        BuyerTypeEnum.Broj_licne_karte_BIH => 35,
        BuyerTypeEnum.Broj_licne_karte_po_Odluci => 36,
        BuyerTypeEnum.Poreski_ID_iz_strane_drzave => 40,
        _ => throw new NotSupportedException(),
    };
}
