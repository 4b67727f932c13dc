namespace Esir.Api;

/// <summary>
/// One item line for printing; Labels holds the labels joined into one text.
/// </summary>
public class EsirInvoiceItemPrint
{
    public string? Gtin { get; set; }
    public string? Name { get; set; }
    public string? MeasurementUnit { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TotalAmount { get; set; }
    public string? Labels { get; set; }
}
