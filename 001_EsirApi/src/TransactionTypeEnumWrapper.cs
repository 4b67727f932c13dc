/*
 * Maps a nullable TransactionType to a localized Sale or Refund label.
 */
using Esir.Api.Sdc;

namespace Esir.Api;

public class TransactionTypeEnumWrapper
{
    public TransactionType? TransactionTypeEnum { get; set; }

    public TransactionTypeEnumWrapper()
    {

    }

    public TransactionTypeEnumWrapper(TransactionType? transactionType)
    {
        TransactionTypeEnum = transactionType;
    }

    /// <summary>
    /// Null gives an empty string; any value other than Sale or Refund throws
    /// NotSupportedException.
    /// </summary>
    public string TransactionTypeText => TransactionTypeEnum switch
    {
        null => string.Empty,
        TransactionType.Sale => "Prodaja",
        TransactionType.Refund => "Refundacija",
        _ => throw new NotSupportedException(),
    };
}
