/*
 * Prints a prepared PrintDocument, checks the printing service and returns PrinterInfo records for
 * printers.
 */
using Esir.Api;
using Esir.Core.Printer.Documents;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esir.Core;

public interface IPrintingService
{
    Task PrintDocument(PrintDocument printDocument);
    Task PrintingServiceAttention();
    Task<IEnumerable<PrinterInfo>> GetPrinters();
}
