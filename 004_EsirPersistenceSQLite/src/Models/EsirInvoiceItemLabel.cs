/*
 * Stored single label of an invoice line, linked by InvoiceItemId.
 */
namespace Esir.Persistence.SQLite.Models;

public class EsirInvoiceItemLabel
{
    public int Id { get; set; }

    public int InvoiceItemId { get; set; }

    public string? Label { get; set; }
}
