/*
 * Operation holding a line count; the parameterless constructor leaves LineCount at zero.
 */
namespace Esir.Core.Printer.Documents
{
    public class LineFeedOperation : TextDocumentOperation
    {
        public LineFeedOperation()
        {
        }

        public LineFeedOperation(int lineCount)
        {
            this.LineCount = lineCount;
        }

        public int LineCount { get; set; }
    }
}
