using Esir.Api;

namespace Esir.Core.Printer;

/// <summary>
/// A local printer that prints PDF documents.
/// </summary>
public interface IPrinter
{
    void PrintPdf(byte[] pdfReport, string printerName);
    List<PrinterInfo> GetPrinters();
}
