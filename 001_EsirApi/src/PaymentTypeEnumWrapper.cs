/*
 * Turns a PaymentType, held as a nullable property, into a localized label for display.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class PaymentTypeEnumWrapper
{
    public PaymentType? PaymentTypeEnum { get; set; }

    public PaymentTypeEnumWrapper()
    {

    }

    public PaymentTypeEnumWrapper(PaymentType transactionType)
    {
        PaymentTypeEnum = transactionType;
    }

    /// <summary>
    /// Null, as left by the parameterless constructor, gives an empty string; any unlisted value
    /// throws NotSupportedException.
    /// </summary>
    public string PaymentTypeText => PaymentTypeEnum switch
    {
        null => string.Empty,
        PaymentType.Card => "Platna kartica",
        PaymentType.Cash => "Gotovina",
        PaymentType.Check => "Ček",
        PaymentType.Voucher => "Vaučer",
        PaymentType.WireTransfer => "Prenos na račun",
        PaymentType.Other => "Drugo bezgotovinsko plaćanje",
        PaymentType.MobileMoney => "Instant plaćanje",
        _ => throw new NotSupportedException(),
    };
}
