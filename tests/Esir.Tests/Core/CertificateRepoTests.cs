using Esir.Core;

namespace Esir.Tests.Core;

public class CertificateRepoTests
{
    /// <summary>
    /// Off Windows the list comes from the current user's personal store. Its folder is made for
    /// the test when missing, and removed again with whatever the test made above it.
    /// </summary>
    [Fact]
    public void TheCertificatesAreListedOffWindows()
    {
        var store = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "corefx", "cryptography", "x509stores", "my"));
        var made = store;
        while (!made.Parent!.Exists)
        {
            made = made.Parent;
        }
        var existed = store.Exists;
        store.Create();
        try
        {
            Assert.NotNull(new CertificateRepo().GetCertificates());
        }
        finally
        {
            if (!existed)
            {
                made.Delete(recursive: true);
            }
        }
    }
}
