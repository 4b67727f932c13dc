using QRCoder;

namespace Esir.Core;

/// <summary>
/// Makes the PNG image of the QR code that holds an invoice's verification URL.
/// </summary>
public class EsirQrCodeGenerator : IEsirQrCodeGenerator
{
    public byte[] CreateQRCode(string verificationUrl)
    {
        using var data = QRCodeGenerator.GenerateQrCode(verificationUrl, QRCodeGenerator.ECCLevel.L);
        return new PngByteQRCode(data).GetGraphic(4);
    }
}
