/*
 * The four QR error-correction levels, L, M, Q and H, from lowest to highest.
 */
namespace Esir.Core.Printer.Documents;

public enum QRCodeCorrectionLevel
{
    L,
    M,
    Q,
    H
}
