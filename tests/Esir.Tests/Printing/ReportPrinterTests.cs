/*
 * Builds a cashier's detailed report with a single cash payment type and no advances, then checks
 * the printed lines and that the document ends with a cut.
 */
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Core.Printer;
using Esir.Core.Printer.Documents;

namespace Esir.Tests.Printing;

public class ReportPrinterTests
{
    [Fact]
    public void CashierReportShowsTheCashierAndLeavesOutTheAdvanceBlockWithoutAdvances()
    {
        var report = new EsirInvoiceDetailedReport
        {
            Tin = "123456789", OrganizationName = "Demo", Cashier = "Ana",
            DateFrom = new DateTime(2025, 1, 1), DateTo = new DateTime(2025, 1, 31),
            TurnoverSale = 1000m, TurnoverRefund = 150m, TurnoverCancellation = 50m,
            AdvancedPaymentTypes = new List<PaymentTypeInfo>(),
            PaymentTypesAmount = new List<PaymentTypeInfo> { new() { PaymentType = PaymentType.Cash, SaleAmount = 1000m, RefundAmount = 150m } },
            CashBalance = new List<PaymentTypeInfo>(),
            InovicesTaxes = new List<TaxRateDTO>(),
        };

        var document = ReportPrinter.CreateDetailedReport(report);

        // Cells are joined with "|", so "Kasir:|Ana" is two cells and "||" marks an empty middle
        // cell.
        var lines = document.Operations.OfType<PrintLineOperation>().Select(l => string.Join("|", l.CellValues)).ToList();
        Assert.Contains("IZVEŠTAJ KASIRA", lines);
        Assert.Contains("Od dana 01.01.2025 do dana 31.01.2025", lines);
        Assert.Contains("Kasir:|Ana", lines);
        // 1000 sale − 150 refund − 50 cancellation = 800, formatted with N2 under the current
        // culture.
        Assert.Contains("UKUPNO:||" + 800m.ToString("N2"), lines);
        // Cash is 1000 sold − 150 refunded = 850.
        Assert.Contains("Gotovina||" + 850m.ToString("N2"), lines);
        // With an empty advance list the report has no "AVANS" line.
        Assert.DoesNotContain("AVANS", lines);
        Assert.IsType<CutOperation>(document.Operations.Last());
    }
}
