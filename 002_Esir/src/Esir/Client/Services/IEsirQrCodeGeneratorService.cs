/*
 * Contract for turning a verification URL into QR code bytes, and those bytes into an image URL.
 */
namespace Esir.Client.Services;

public interface IEsirQrCodeGeneratorService
{
    byte[] CreateQRCode(string verificationUrl);
    string ConvertToImageUrl(byte[] qrCode);
}
