namespace Esir.Api;

/// <summary>
/// A payment type the user may pick; FiskalId is its PaymentType number, Value the amount typed.
/// </summary>
public class EsirPaymentType
{
    public int Id { get; set; }
    public string? PaymentId { get; set; }
    public string? Name { get; set; }
    public int FiskalId { get; set; }
    public decimal? Value { get; set; }
}
