/*
 * Turns a verification URL into the bytes of a QR code.
 */
namespace Esir.Core;

public interface IEsirQrCodeGenerator
{
    byte[] CreateQRCode(string verificationUrl);
}
