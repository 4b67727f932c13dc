namespace Esir.Persistence.SQLite.Models;

/// <summary>
/// A payment type the user may pick; FiskalId is its PaymentType number. The typed amount is not
/// stored.
/// </summary>
public class EsirPaymentTypeRecord
{
    public int Id { get; set; }

    public string? PaymentId { get; set; }

    public string? Name { get; set; }

    public int FiskalId { get; set; }
}
