namespace Esir.Api.EnumWrappers;

/// <summary>
/// Kinds of buyer id; BuyerTypeEnumWrapper gives each its code and text.
/// </summary>
public enum BuyerTypeEnum
{
    PIB_Kupca,
    JMBG,
    PIB_i_JBKJS,
    Broj_licne_karte,
    Broj_izbeglicke_legitimacije,
    EBS,
    Broj_pasosa,
    Broj_pasosa_strano_lice,
    Broj_diplomatske_legitimacije,
    Broj_licne_karte_MKD,
    Broj_licne_karte_MNE,
    Broj_licne_karte_ALB,
    Broj_licne_karte_BIH,
    Broj_licne_karte_po_Odluci,
    Poreski_ID_iz_strane_drzave
}
