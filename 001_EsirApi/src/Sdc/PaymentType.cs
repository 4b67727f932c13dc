namespace Esir.Api.Sdc;

/// <summary>
/// Payment kinds with the signing device's numbers (Cash 1, Voucher 5).
/// </summary>
public enum PaymentType
{
    Other = 0,
    Cash = 1,
    Card = 2,
    Check = 3,
    WireTransfer = 4,
    Voucher = 5,
    MobileMoney = 6
}
