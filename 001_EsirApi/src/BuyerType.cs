/*
 * Plain data holder pairing an integer Id with an optional Value.
 */
namespace Esir.Api;

public class BuyerType
{
    public int Id { get; set; }
    public string? Value { get; set; }
}
