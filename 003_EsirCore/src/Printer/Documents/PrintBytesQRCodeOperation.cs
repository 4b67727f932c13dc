/*
 * Operation carrying raw bytes for a QR code along with its alignment, size, model and correction
 * level. The parameterless constructor leaves Bytes null and the other values at their defaults,
 * so the JSON deserialiser can create it first and fill the properties afterwards.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintBytesQRCodeOperation : TextDocumentOperation
    {
        public PrintBytesQRCodeOperation()
        {
        }

        public PrintBytesQRCodeOperation(byte[] bytes, QRCodeAlignment alignment, int size, QRCodeModel model, QRCodeCorrectionLevel correctionLevel)
        {
            this.Bytes = bytes;
            this.Alignment = alignment;
            this.Size = size;
            this.Model = model;
            this.CorrectionLevel = correctionLevel;
        }

        public byte[] Bytes { get; set; }

        public QRCodeAlignment Alignment { get; set; }

        public int Size { get; set; }

        public QRCodeModel Model { get; set; }

        public QRCodeCorrectionLevel CorrectionLevel { get; set; }
    }
}
