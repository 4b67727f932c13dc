/*
 * Reads certificates from the operating system's personal store, which is the machine's on Windows
 * and the current user's elsewhere. GetCertificates lists them for display, and the Thumbprint it
 * returns is what GetCertificate takes to load one. Every failure in either method is rethrown as
 * EsirCertificateException with the original as inner exception.
 */
using System.Security.Cryptography.X509Certificates;
using Esir.Api;
using Esir.Core.Exceptions;

namespace Esir.Core
{
    public class CertificateRepo : ICertificateRepo
    {
        public X509Certificate2 GetCertificate(string certThumbprint)
        {
            try
            {
                var selectedStore = new X509Store(StoreName.My, OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                // OpenExistingOnly makes Open throw when the store does not exist instead of
                // creating it, and the catch below turns that into an EsirCertificateException.
                selectedStore.Open(OpenFlags.OpenExistingOnly);
                // validOnly: true drops certificates that fail chain validation. When no valid
                // match is found, indexing [0] on the empty result throws, which the catch wraps.
                var certificate = selectedStore.Certificates.Find(
                    X509FindType.FindByThumbprint, certThumbprint, validOnly: true)[0];
                return certificate;
            }
            catch (Exception e)
            {
                throw new EsirCertificateException($"Certificate with thumbprint {certThumbprint} could not be loaded", e);
            }

        }

        /// <summary>
        /// Lists every certificate in the personal store (the machine's on Windows, the current user's
        /// elsewhere), including invalid ones. The Thumbprint returned here is the value
        /// GetCertificate expects.
        /// </summary>
        public IEnumerable<CertificateInfo> GetCertificates()
        {
            try
            {
                var selectedStore = new X509Store(StoreName.My, OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                selectedStore.Open(OpenFlags.OpenExistingOnly);
                var certificates = selectedStore.Certificates;
                selectedStore.Close();

                // ToList runs the projection inside the try, so errors from GetNameInfo are
                // wrapped too. Passing false reads the subject name and true reads the issuer
                // name.
                return certificates.Cast<X509Certificate2>()
                        .Select((x) => new CertificateInfo()
                        {
                            IssuedTo = x.GetNameInfo(X509NameType.SimpleName, false),
                            ExpirationDate = x.NotAfter,
                            IssuedBy = x.GetNameInfo(X509NameType.SimpleName, true),
                            Thumbprint = x.Thumbprint
                        })
                        .ToList();
            }
            catch (Exception e)
            {
                throw new EsirCertificateException("Certificates could not be loaded", e);
            }

        }
    }
}
