/*
 * A printable document built as an ordered list of operations, plus a table of distinct line
 * formats that print-line operations refer to by index.
 */
namespace Esir.Core.Printer.Documents
{
    using System.Collections.Generic;

    public class TextDocument : PrinterDocument
    {
        public TextDocument()
        {
        }

        public TextDocument(string? user, string? description) : base(user, description)
        {
        }

        public List<string> LineFormats { get; set; } = new List<string>();

        public List<TextDocumentOperation> Operations { get; set; } = new List<TextDocumentOperation>();

        /// <summary>
        /// Reuses the index of an equal format already in the table, or appends a new one, so each
        /// format is stored once. Adding "{0} {1}" twice yields one format at index 0 and two lines
        /// pointing to it.
        /// </summary>
        public void AddLine(string format, params string[] contents)
        {
            int formatIndex = -1;
            for (int i = 0; i < LineFormats.Count; i++)
            {
                if (LineFormats[i].Equals(format))
                {
                    formatIndex = i;
                    break;
                }
            }

            if (formatIndex == -1)
            {
                LineFormats.Add(format);
                formatIndex = LineFormats.Count - 1;
            }

            Operations.Add(new PrintLineOperation(formatIndex, contents));
        }
    }
}
