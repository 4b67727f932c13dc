// Stand-in for the vendor's licence server that ESIR's licencing service asks over HTTPS
// (TLS 1.2 only). It holds no signing key, so it can never confirm a licence: every licence
// check is refused with HTTP 400. ESIR reaches it through the ESIR_LICENCING_URL setting.
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// The subject ESIR's certificate check expects from the licence server.
const string Subject = "CN=licence.teltemex.com";

using var rsa = RSA.Create(2048);
var request = new CertificateRequest(Subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
using var ephemeral = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
var certificate = X509CertificateLoader.LoadPkcs12(ephemeral.Export(X509ContentType.Pfx), null);

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(7570, listen => listen.UseHttps(https =>
{
    https.ServerCertificate = certificate;
    https.SslProtocols = SslProtocols.Tls12;
})));
var app = builder.Build();
app.Logger.LogInformation("Serving {Subject} (SHA-256 {Thumbprint}) on https://localhost:7570",
    certificate.Subject, certificate.GetCertHashString(HashAlgorithmName.SHA256));

app.MapGet("/api/v1/licences/check", (string? data) =>
{
    int length = -1;
    try { length = Convert.FromBase64String(data ?? "").Length; } catch (FormatException) { }
    app.Logger.LogInformation("Licence check refused (encrypted request of {Length} bytes)", length);
    return Results.Text("Invalid licence", statusCode: 400);
});

app.Run();
