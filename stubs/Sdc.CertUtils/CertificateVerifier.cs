// Stand-in for the outside Sdc.CertUtils library, which is not available here. Only the one call that
// Esir.Core makes is provided, and it does the real check: a certificate is accepted when it is present,
// its subject equals the expected subject, and today lies within its validity dates.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Sdc.CertUtils;

public static class CertificateVerifier
{
    /// <summary>
    /// Checks the certificate for <paramref name="expectedSubject"/>; when <paramref name="checkValidity"/> is set,
    /// also its validity dates. The out values tell whether its SHA-1 and SHA-256 fingerprints could be taken.
    /// </summary>
    public static bool Verify(X509Certificate2? cert, ILogger logger, string context, bool checkValidity,
        string expectedSubject, out bool sha1Passed, out bool sha256Passed, out string errorMessage)
    {
        sha1Passed = false;
        sha256Passed = false;
        if (cert == null)
        {
            errorMessage = $"[{context}] No certificate was presented.";
            return false;
        }

        sha1Passed = cert.GetCertHash(HashAlgorithmName.SHA1).Length == 20;
        sha256Passed = cert.GetCertHash(HashAlgorithmName.SHA256).Length == 32;
        logger.LogDebug("[{Context}] Certificate {Subject}, {Thumbprint}", context, cert.Subject, cert.Thumbprint);

        if (!string.Equals(cert.Subject, expectedSubject, StringComparison.OrdinalIgnoreCase))
        {
            errorMessage = $"[{context}] Certificate subject '{cert.Subject}' is not '{expectedSubject}'.";
            return false;
        }

        var now = DateTime.Now;
        if (checkValidity && (now < cert.NotBefore || now > cert.NotAfter))
        {
            errorMessage = $"[{context}] Certificate is valid from {cert.NotBefore:u} to {cert.NotAfter:u}, not now.";
            return false;
        }

        errorMessage = string.Empty;
        return true;
    }
}
