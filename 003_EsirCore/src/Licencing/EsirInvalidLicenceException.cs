namespace Esir.Core.Licencing;

/// <summary>
/// Thrown when attempting to use an invalid licence
/// </summary>
public class EsirInvalidLicenceException : EsirLicencingException
{
    /// <summary>
    /// Derives from EsirLicencingException, so licensing catch blocks also handle invalid licences.
    /// </summary>
    public EsirInvalidLicenceException(string message) : base(message) { }

    public EsirInvalidLicenceException(string message, Exception innerException) : base(message, innerException) { }
}
