namespace Esir.Core;

/// <summary>
/// A request file that does not follow the file format.
/// </summary>
public class ParserException : Exception
{
    public ParserException(string message) : base(message)
    {
    }
}
