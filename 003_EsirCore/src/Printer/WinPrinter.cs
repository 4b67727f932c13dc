/*
 * Prints PDF bytes on Windows by writing them to a temporary file and running a command-line
 * printing executable that ships as an embedded resource. The constructor copies that executable
 * into a temp folder if it is not already there. Each print call writes its own uniquely named PDF
 * to that folder, waits for the tool to exit and deletes the file. The class also lists installed
 * printer names.
 */
namespace Esir.Core.Printer
{
    using System.Diagnostics;
    using System.Drawing.Printing;
    using System.Reflection;
    using Esir.Api;

    public class WinPrinter : IPrinter
    {
        private readonly string _PrinterExeName = "PDFtoPrinter.exe";
        private string _TempReportPath = Path.Combine(Path.GetTempPath(), "telteMex", "ESIR+");
        private string _TempPrinterExePath = Path.Combine(Path.GetTempPath(), "telteMex", "ESIR+", "PDFtoPrinter.exe");

        public WinPrinter()
        {
            PreparePrintingEngine();
        }

        private void PreparePrintingEngine()
        {
            Directory.CreateDirectory(_TempReportPath);
            // Extraction happens only when the file is absent, so an existing copy is reused by
            // later instances and runs.
            if (!File.Exists(_TempPrinterExePath))
            {
                var asm = Assembly.GetExecutingAssembly();
                foreach (var resName in asm.GetManifestResourceNames())
                {
                    // Resources are matched by name suffix; the first match is copied and the loop
                    // stops.
                    if (resName.EndsWith("Printer." + _PrinterExeName))
                    {
                        using (Stream stream = asm.GetManifestResourceStream(resName)!)
                        {
                            using (var fileStream = new FileStream(_TempPrinterExePath, FileMode.CreateNew, FileAccess.Write))
                            {
                                stream.CopyTo(fileStream);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void PrintPdf(byte[] pdfReport, string printerName)
        {
            // The timestamp has second resolution, so a unique suffix keeps two reports started in
            // the same second in two files.
            string reportFileName = "Report" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".pdf";
            string tempReportPath = Path.Combine(_TempReportPath, reportFileName);
            // Quoting the arguments keeps spaces intact. Quotes are stripped from the printer name
            // so it cannot close the quoted argument early. An empty printer name means only the
            // file path is passed.
            string arguments = "\"" + tempReportPath + "\"";

            if (!String.IsNullOrEmpty(printerName))
            {
                arguments += $" \"{printerName.Replace("\"", string.Empty)}\"";
            }

            try
            {
                File.WriteAllBytes(tempReportPath, pdfReport);

                using var process = new Process();
                var startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = _TempPrinterExePath;
                startInfo.UseShellExecute = true;
                startInfo.Arguments = arguments;
                process.StartInfo = startInfo;
                using var printing = Process.Start(startInfo)!;
                // Waiting before the finally block runs keeps the PDF on disk for as long as the
                // tool is running.
                printing.WaitForExit();
            }
            finally
            {
                if (File.Exists(tempReportPath))
                {
                    File.Delete(tempReportPath);
                }
            }
        }

        /// <summary>
        /// Each installed printer name becomes a PrinterInfo with only Name set.
        /// </summary>
        public List<PrinterInfo> GetPrinters()
        {
            var printerNames = new List<PrinterInfo>();
            foreach (var printer in PrinterSettings.InstalledPrinters)
            {
                printerNames.Add(new PrinterInfo()
                {
                    Name = printer as string
                });
            }
            return printerNames;
        }
    }
}
