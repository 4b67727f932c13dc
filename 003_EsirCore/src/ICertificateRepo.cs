/*
 * Fetches one X509 certificate by thumbprint, or lists CertificateInfo summaries of certificates.
 */
using Esir.Api;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Esir.Core;

public interface ICertificateRepo
{
    public X509Certificate2 GetCertificate(string certThumbprint);
    public IEnumerable<CertificateInfo> GetCertificates();
}
