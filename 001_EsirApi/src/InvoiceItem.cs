namespace Esir.Api;

/// <summary>
/// One item line of an invoice request.
/// </summary>
public class InvoiceItem
{
    public string? Gtin { get; set; }
    public string? Name { get; set; }
    public string? Code { get; set; }
    public string? MeasurementUnit { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public string[]? Labels { get; set; }
    public decimal TotalAmount { get; set; }
}
