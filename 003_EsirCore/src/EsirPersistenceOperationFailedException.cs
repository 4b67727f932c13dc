/*
 * Wraps a failed persistence step with its cause, e.g. operation save gives the message
 * Persistence operation failed: save.
 */
namespace Esir.Core;

public class EsirPersistenceOperationFailedException : EsirPersistenceException
{
    public EsirPersistenceOperationFailedException(string operation, Exception innerException) : base("Persistence operation failed: " + operation, innerException)
    {
    }
}
