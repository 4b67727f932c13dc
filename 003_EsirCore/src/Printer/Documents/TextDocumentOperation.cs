/*
 * Common base type that every document operation derives from, carrying no data.
 */
namespace Esir.Core.Printer.Documents
{
    public class TextDocumentOperation
    {
        public TextDocumentOperation()
        {
        }
    }
}
