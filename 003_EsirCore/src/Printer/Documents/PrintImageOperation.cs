/*
 * Operation holding image bytes with width and height. It has no parameterless constructor, so
 * deserialisation must bind values through this constructor's parameters.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintImageOperation : TextDocumentOperation
    {
        public PrintImageOperation(int width, int height, byte[] image)
        {
            this.Image = image;
            this.Width = width;
            this.Height = height;
        }

        public byte[] Image { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
