// Stand-in for the local Windows printer (WinPrinter), which cannot print off Windows: each PDF is
// saved into a folder under the temp directory instead, and this folder is the one printer listed.
using Esir.Api;
using Esir.Core.Printer;
using Microsoft.Extensions.Logging;

namespace LocalPrinter;

public class PdfFolderPrinter : IPrinter
{
    public const string PRINTER_NAME = "PDF-FOLDER";
    private readonly string _Folder = Path.Combine(Path.GetTempPath(), "EsirLocalPrinter");
    private readonly ILogger<PdfFolderPrinter> _Logger;

    public PdfFolderPrinter(ILogger<PdfFolderPrinter> logger)
    {
        _Logger = logger;
        Directory.CreateDirectory(_Folder);
        _Logger.LogInformation("Local printer stand-in saves PDFs into {Folder}", _Folder);
    }

    public void PrintPdf(byte[] pdfReport, string printerName)
    {
        var name = string.IsNullOrEmpty(printerName) ? "default" : string.Concat(printerName.Split(Path.GetInvalidFileNameChars()));
        var file = Path.Combine(_Folder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}_{name}.pdf");
        File.WriteAllBytes(file, pdfReport);
        _Logger.LogInformation("Printed PDF on {Printer} into {File}", name, file);
    }

    public List<PrinterInfo> GetPrinters()
    {
        return new List<PrinterInfo> { new PrinterInfo { Name = PRINTER_NAME } };
    }
}
