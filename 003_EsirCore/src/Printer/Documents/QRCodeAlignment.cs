/*
 * Three horizontal placements a QR code can take: left, centre and right.
 */
namespace Esir.Core.Printer.Documents;

public enum QRCodeAlignment
{
    Left,
    Center,
    Right
}
