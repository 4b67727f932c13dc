/*
 * Base for printable documents, carrying an optional user and description. Both stay null when the
 * parameterless constructor is used.
 */
namespace Esir.Core.Printer.Documents
{
    public class PrinterDocument
    {
        public PrinterDocument()
        {
        }

        public PrinterDocument(string user, string description)
        {
            this.User = user;
            this.Description = description;
        }

        public string? User { get; set; }

        public string? Description { get; set; }
    }
}
