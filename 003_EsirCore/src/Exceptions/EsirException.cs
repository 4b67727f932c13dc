namespace Esir.Core.Exceptions;

/// <summary>
/// Base of the failures that the program reports to its callers.
/// </summary>
public class EsirException : Exception
{
    public EsirException(string message) : base(message)
    {
    }

    public EsirException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
