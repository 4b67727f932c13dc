using Esir.Api;
using Esir.Api.Print;

namespace Esir.Core;

/// <summary>
/// Makes the PDF documents that are printed on a standard printer.
/// </summary>
public interface IReportGenerator
{
    byte[] GeneratePdfInvoice(EsirInvoicePrint invoice);
    byte[] GeneratePdfPrintReport(EsirReportPrint report);
}
