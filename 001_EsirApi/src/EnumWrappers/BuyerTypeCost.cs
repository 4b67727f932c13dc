namespace Esir.Api.EnumWrappers;

/// <summary>
/// Kinds of buyer cost center id; BuyerTypeCostEnumWrapper gives each its code and text.
/// </summary>
public enum BuyerTypeCost
{
    Broj_SNPDV,
    Broj_LNPDV,
    Broj_PPO_PDV,
    Broj_ZPPO_PDV,
    Broj_MPPO_PDV,
    Broj_IPPO_PDV,
    Broj_korporacijske_kartice,
    Vremenski_period_kalendarski_mesec
}
