/*
 * Empty class with no members, so instances carry no data.
 */
namespace Esir.Api;

public class GetAllTaxRates
{
}
