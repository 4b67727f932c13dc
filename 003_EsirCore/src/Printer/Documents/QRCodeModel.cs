/*
 * The two QR code symbol models the QR standard defines, Model 1 and Model 2.
 */
namespace Esir.Core.Printer.Documents;

public enum QRCodeModel
{
    Model1,
    Model2
}
