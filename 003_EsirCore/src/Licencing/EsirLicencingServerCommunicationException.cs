/*
 * Licensing exception for failed communication with the licensing server; neither constructor is
 * parameterless, so a message must be passed.
 */
namespace Esir.Core.Licencing;

public class EsirLicencingServerCommunicationException : EsirLicencingException
{
    public EsirLicencingServerCommunicationException(string message) : base(message) { }

    public EsirLicencingServerCommunicationException(string message, Exception innerException) : base(message, innerException) { }
}
