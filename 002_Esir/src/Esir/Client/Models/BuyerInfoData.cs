namespace Esir.Client.Models;

/// <summary>
/// Buyer identification and optional buyer field entered in the BuyerInfo dialog. Each type id is
/// the numeric code chosen in the dialog; the formats give the "type:value" text the signing
/// request expects, e.g. "10:123456789".
/// </summary>
public class BuyerInfoData
{
    public string? BuyerTypeId { get; set; }
    public string? BuyerId { get; set; }
    public string? BuyerCostTypeId { get; set; }
    public string? BuyerCostId { get; set; }

    public string BuyerIdFormat => $"{BuyerTypeId}:{BuyerId}";
    public string BuyerCostIdFormat => $"{BuyerCostTypeId}:{BuyerCostId}";
}
