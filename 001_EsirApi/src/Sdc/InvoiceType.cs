namespace Esir.Api.Sdc;

/// <summary>
/// Kind of the fiscal invoice; the numbers are the ones the signing device uses.
/// </summary>
public enum InvoiceType
{
    Normal = 0,
    ProForma = 1,
    Copy = 2,
    Training = 3,
    Advance = 4
}
