namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// Catalogue article, not tied to any receipt. When read, Label is split on ';' with blanks trimmed
/// and empty entries dropped, so "A; E;" gives A and E.
/// </summary>
public class EsirItem
{
    public int Id { get; set; }

    /// <summary>
    /// Traidske bar kod
    /// </summary>
    public string? Gtin { get; set; }

    /// <summary>
    /// Naziv artikla
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Sifra artikla
    /// </summary>
    public string? Code { get; set; }

    /// <summary>
    /// Lista labela koju treba razdvajati sa ';' npr. A;E;N
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// Cena po jedinici
    /// </summary>
    public decimal UnitPrice { get; set; }

    /// <summary>
    /// Oznaka mereece jedinice
    /// </summary>
    public string? MeasurementUnit { get; set; }

    /// <summary>
    /// ID artikla
    /// </summary>
    public string? ExternalId { get; set; }
}
