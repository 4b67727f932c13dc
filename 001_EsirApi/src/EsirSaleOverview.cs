namespace Esir.Api;

/// <summary>
/// Holds sale info that will be exported to the CSV file. This object will be serialized (in padding way)
/// </summary>
public class EsirSaleOverview
{
    /// <summary>
    /// Date is not nullable, so an unset value exports as DateTime.MinValue rather than blank.
    /// </summary>
    public DateTime Date { get; set; }
    public string? BuyerID { get; set; }
    public string? TotalCounter { get; set; }
    public string? PFRNumber { get; set; }
    public string? REFNumber { get; set; }
    public string? PaymentType { get; set; }
    public string? ExternalCode { get; set; }
    public int Position { get; set; }
    public string? ItemExternalCode { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    /// <summary>
    /// Quantity, tax and prices are decimal, so no binary floating-point rounding enters before
    /// export.
    /// </summary>
    public decimal ItemQuantity { get; set; }
    public decimal ItemTax { get; set; }
    public decimal ItemPrice { get; set; }
    public decimal ItemTotalPrice { get; set; }
}
