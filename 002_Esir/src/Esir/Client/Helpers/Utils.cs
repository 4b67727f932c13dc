using Esir.Api;

namespace Esir.Client.Helpers;

public static class Utils
{
    /// <summary>
    /// Same rule the server applies when it marks an invoice as a voucher: the item name starts
    /// with one of the voucher codes 20: to 23:.
    /// </summary>
    public static bool IsItemVoucher(EsirItemGrid item)
        => item.Name is { } name && (name.StartsWith("20:") || name.StartsWith("21:")
                                     || name.StartsWith("22:") || name.StartsWith("23:"));

    /// <summary>
    /// An advance article is one whose name says "avans" ("Kreirajte avans artikle").
    /// </summary>
    public static bool IsItemAdvance(EsirItemGrid item)
        => item.Name?.Contains("avans", StringComparison.InvariantCultureIgnoreCase) == true;
}
