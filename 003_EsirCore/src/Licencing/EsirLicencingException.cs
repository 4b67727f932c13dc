/*
 * Base for licensing exceptions, so callers can catch licensing failures with one type, or catch
 * EsirException for broader handling.
 */
using Esir.Core.Exceptions;

namespace Esir.Core.Licencing;

public class EsirLicencingException : EsirException
{
   public EsirLicencingException(string message) : base(message) { }

    public EsirLicencingException(string message, Exception innerException) : base(message, innerException) { }
}
