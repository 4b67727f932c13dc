/*
 * Holds an optional array of item code strings, null when unset.
 */
namespace Esir.Api;

public class DeleteItems
{
    public string[]? ItemCodes { get; set; }
}
