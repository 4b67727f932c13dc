/*
 * Exception for certificate failures, derived from EsirException, so handlers for EsirException
 * also catch it.
 */
namespace Esir.Core.Exceptions;

[Serializable]
public class EsirCertificateException : EsirException
{
    private static readonly string DefaultMessage = "ESIR+ certificate exception";
       
    /// <summary>
    /// Uses DefaultMessage so an argument-less throw still carries a descriptive message.
    /// </summary>
    public EsirCertificateException() : base(DefaultMessage) { }
       
    public EsirCertificateException(string message) : base(message) { }

    public EsirCertificateException(string message, Exception innerException)
        : base(message, innerException) { }
}
