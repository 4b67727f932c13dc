/*
 * Operation with one flag, FullCut, which stays false when the parameterless constructor is used.
 */
namespace Esir.Core.Printer.Documents
{
    public class CutOperation : TextDocumentOperation
    {
        public CutOperation()
        {
        }

        public CutOperation(bool fullCut)
        {
            this.FullCut = fullCut;
        }

        public bool FullCut { get; set; }
    }
}
