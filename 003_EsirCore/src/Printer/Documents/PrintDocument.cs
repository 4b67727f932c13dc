/*
 * Pairs a target printer name with an optional text document to print.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrintDocument
    {
        public string PrinterName { get; set; }

        public TextDocument? Document { get; set; }
    }
}
