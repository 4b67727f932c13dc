/*
 * Carries no data; its type name alone identifies it when serialised.
 */
namespace Esir.Core.Printer.Documents
{
    public class EjectOperation : TextDocumentOperation
    {
        public EjectOperation()
        {
        }
    }
}
