/*
 * Wraps a nullable InvoiceType for value comparison and for turning it into a localized label. Two
 * wrappers holding the same value, including both null, are equal and hash alike.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class InvoiceTypeEnumWrapper
{
    public InvoiceType? InvoiceTypeEnum { get; set; }

    public InvoiceTypeEnumWrapper()
    {

    }

    public InvoiceTypeEnumWrapper(InvoiceType? invoiceType)
    {
        InvoiceTypeEnum = invoiceType;
    }

    /// <summary>
    /// Equality looks only at the wrapped value; null or another type is never equal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        var cast = obj as InvoiceTypeEnumWrapper;

        return cast is not null && cast.InvoiceTypeEnum == InvoiceTypeEnum;
    }

    public override int GetHashCode()
    {
        return InvoiceTypeEnum.GetHashCode();
    }

    /// <summary>
    /// Null yields an empty string; any unlisted enum value throws NotSupportedException.
    /// </summary>
    public string InvoiceTypeText => InvoiceTypeEnum switch
    {
        null => string.Empty,
        InvoiceType.Normal => "Promet",
        InvoiceType.Advance => "Avans",
        InvoiceType.Copy => "Kopija",
        InvoiceType.ProForma => "Predračun",
        InvoiceType.Training => "Obuka",
        _ => throw new NotSupportedException(),
    };
}
