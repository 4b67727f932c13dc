/*
 * Same shape as the byte-based QR operation, but the content is text. The parameterless
 * constructor leaves Text null and the rest at defaults, so the deserialiser can create it and
 * then fill each property.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintQRCodeOperation : TextDocumentOperation
    {
        public PrintQRCodeOperation()
        {
        }

        public PrintQRCodeOperation(string text, QRCodeAlignment alignment, int size, QRCodeModel model, QRCodeCorrectionLevel correctionLevel)
        {
            this.Text = text;
            this.Alignment = alignment;
            this.Size = size;
            this.Model = model;
            this.CorrectionLevel = correctionLevel;
        }

        public string Text { get; set; }

        public QRCodeAlignment Alignment { get; set; }

        public int Size { get; set; }

        public QRCodeModel Model { get; set; }

        public QRCodeCorrectionLevel CorrectionLevel { get; set; }
    }
}
