/*
 * Operation holding one divider character; without an argument it stays '\0'.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintDividerOperation : TextDocumentOperation
    {
        public PrintDividerOperation()
        {
        }

        public PrintDividerOperation(char dividerChar)
        {
            this.DividerChar = dividerChar;
        }

        public char DividerChar { get; set; }
    }
}
