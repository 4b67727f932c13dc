/*
 * Carries no data; its type name alone identifies it when serialised.
 */
namespace Esir.Core.Printer.Documents
{
    public class SelectNormalModeOperation : TextDocumentOperation
    {
        public SelectNormalModeOperation()
        {
        }
    }
}
