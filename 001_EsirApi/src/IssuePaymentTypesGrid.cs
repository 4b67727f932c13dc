namespace Esir.Api;

/// <summary>
/// One payment of an issued invoice; PaymentType holds the PaymentType number.
/// </summary>
public class IssuePaymentTypesGrid
{
    public int PaymentType { get; set; }
    public string? Name { get; set; }
    public decimal Amount { get; set; }
}
