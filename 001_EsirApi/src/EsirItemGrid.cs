/*
 * Row model for one invoice item, with data-annotation checks on the fields a row needs.
 */
using System.ComponentModel.DataAnnotations;

namespace Esir.Api;

public class EsirItemGrid
{
    public int Id { get; set; }
    public int InvoiceId { get; set; }
    public string? Gtin { get; set; }
    [Required]
    public string? Name { get; set; }
    [Required]
    public string? Code { get; set; }
    /// <summary>
    /// An empty Labels collection still passes Required; only null fails.
    /// </summary>
    [Required]
    public IEnumerable<string>? Labels { get; set; }
    /// <summary>
    /// Required never fails on a non-nullable decimal, so a zero UnitPrice still passes.
    /// </summary>
    [Required]
    public decimal UnitPrice { get; set; }
    [Required]
    public string? MeasurementUnit { get; set; }
    public string? ExternalId { get; set; }
    public decimal Quantity { get; set; }
    public decimal TotalAmount { get; set; }
    public string? Label { get; set; }
    public string? CodeName { get; set; }
}
