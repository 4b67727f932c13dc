/*
 * Operation selecting a logo by index; the parameterless constructor leaves the index at zero.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintLogoOperation : TextDocumentOperation
    {
        public PrintLogoOperation()
        {
        }

        public PrintLogoOperation(int logoIndex)
        {
            this.LogoIndex = logoIndex;
        }

        public int LogoIndex { get; set; }
    }
}
