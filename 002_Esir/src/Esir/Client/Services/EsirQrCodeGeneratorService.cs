using QRCoder;

namespace Esir.Client.Services;

/// <summary>
/// Draws the invoice verification URL as a PNG QR code for the preview page.
/// </summary>
public class EsirQrCodeGeneratorService : IEsirQrCodeGeneratorService
{
    public byte[] CreateQRCode(string verificationUrl)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(verificationUrl, QRCodeGenerator.ECCLevel.L);
        return new PngByteQRCode(data).GetGraphic(4);
    }

    public string ConvertToImageUrl(byte[] qrCode) => "data:image/png;base64," + Convert.ToBase64String(qrCode);
}
