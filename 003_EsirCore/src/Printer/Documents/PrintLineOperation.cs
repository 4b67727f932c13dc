/*
 * One line of text: FormatIndex points into the owning TextDocument's LineFormats, and CellValues
 * holds the values for that format.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintLineOperation : TextDocumentOperation
    {
        public PrintLineOperation()
        {
        }

        public PrintLineOperation(int formatIndex, string[] cellValues)
        {
            this.FormatIndex = formatIndex;
            this.CellValues = cellValues;
        }

        public int FormatIndex { get; set; }

        public string[] CellValues { get; set; }
    }
}
