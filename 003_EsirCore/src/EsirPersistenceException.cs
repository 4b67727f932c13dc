namespace Esir.Core;

/// <summary>
/// Base of the failures of the persistence service.
/// </summary>
public class EsirPersistenceException : Exception
{
    public EsirPersistenceException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
