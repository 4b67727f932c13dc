namespace Esir.Api.Sdc;

/// <summary>
/// Sale or refund; Sale is 0, which TaxRateDTO relies on.
/// </summary>
public enum TransactionType
{
    Sale = 0,
    Refund = 1
}
