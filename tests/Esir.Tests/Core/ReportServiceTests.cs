using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;
using Esir.Core;

namespace Esir.Tests.Core;

public class ReportServiceTests
{
    private static EsirInvoice Invoice(InvoiceType invoiceType, TransactionType transactionType, decimal total, params (PaymentType Type, decimal Amount)[] payments) => new()
    {
        InvoiceType = invoiceType, TransactionType = transactionType, TotalAmount = total, TaxItems = [],
        Payment = payments.Select(p => new EsirInvoicePayments { PaymentType = p.Type, Amount = p.Amount }).ToArray()
    };

    [Fact]
    public async Task AdvanceSalesCountEachPaymentOnceAndNoEarlierAdvanceCarriesIntoThem()
    {
        // A regular credit note that carried an applied advance, then two advance sales paid in
        // cash and by card.
        var refund = Invoice(InvoiceType.Normal, TransactionType.Refund, 600, (PaymentType.Cash, 400));
        refund.AdvancedPaymentAmount = 200;
        var invoices = new List<EsirInvoice>
        {
            refund,
            Invoice(InvoiceType.Advance, TransactionType.Sale, 100, (PaymentType.Cash, 50), (PaymentType.Card, 50)),
            Invoice(InvoiceType.Advance, TransactionType.Sale, 300, (PaymentType.Cash, 100), (PaymentType.Card, 200)),
        };
        var service = new ReportService(Fake<IEsirPersistenceService>.With(("GetEsirInvoices", _ => Task.FromResult(invoices))));

        var report = await service.GetDetailedReport(new DetailedReportRequest());

        Assert.Equal(new[] { (PaymentType.Cash, 150m), (PaymentType.Card, 250m) }, report.AdvancedPaymentTypes.Select(p => (p.PaymentType, p.SaleAmount)));
        Assert.Equal((0m, 400m), (report.PaymentTypesAmount.Single().SaleAmount, report.PaymentTypesAmount.Single().RefundAmount));
        Assert.Equal(400m, report.AdvanceSale);
    }
}
