/*
 * Stored line of an invoice, linked to it by InvoiceId, with quantity, unit price, total and its
 * own list of label rows.
 */
namespace Esir.Persistence.SQLite.Models;

public class EsirInvoiceItem
{
    public int Id { get; set; }

    public int InvoiceId { get; set; }

    public string? Gtin { get; set; }

    public string Name { get; set; } = null!;

    public string? Code { get; set; }

    public List<EsirInvoiceItemLabel> Labels { get; set; } = null!;

    public decimal UnitPrice { get; set; }

    public string MeasurementUnit { get; set; } = null!;

    public decimal Quantity { get; set; }

    public decimal TotalAmount { get; set; }
}
