namespace Esir.Api.Sdc;

/// <summary>
/// One item line as it is sent to the signing device.
/// </summary>
public class SignInvoiceItem
{
    public string? Gtin { get; set; }
    public string? Name { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public string[]? Labels { get; set; }
    public decimal TotalAmount { get; set; }
}
