/*
 * Stored tax row of an invoice, linked by InvoiceId; the mapper renames its Tax-prefixed fields
 * for the core model.
 */
namespace Esir.Persistence.SQLite.Models;

public class EsirInvoiceTax
{
    public int Id { get; set; }

    public int InvoiceId { get; set; }

    public string? TaxLabel { get; set; }

    public string? TaxCategoryName { get; set; }

    public int? TaxCategoryType { get; set; }

    public decimal TaxRate { get; set; }

    public decimal TaxAmount { get; set; }
}
