/*
 * Carries certificate IssuedTo, IssuedBy, expiration date and thumbprint as plain properties.
 */
namespace Esir.Api;

public class CertificateInfo
{
    public string? IssuedTo { get; set; }
    public string? IssuedBy { get; set; }
    public DateTime ExpirationDate { get; set; }
    public string? Thumbprint { get; set; }
}
