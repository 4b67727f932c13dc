/*
 * Runs IssueInvoice the way file mode does, with the device, the persistence layer and the printer
 * replaced by Fake proxies. Fake throws NotSupportedException for any method it was not given, so
 * each test names every call the path makes. SaveInvoice, UpdateInvoice and GetEsirInvoice share
 * one captured invoice, so the printed receipt is built from what the store holds after signing.
 * SampleResponse is also the expected answer in FileModeTests.
 */
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core;
using EsirSettings = Esir.Core.Models.EsirSettings;
using Esir.Core.Exceptions;
using Esir.Core.Licencing;
using Esir.Core.Printer.Documents;
using Microsoft.Extensions.Logging.Abstractions;

namespace Esir.Tests.Core;

/// <summary>
/// IssueInvoice as file mode runs it, with the device, the database and the printing service faked.
/// </summary>
public class InvoiceJobTests
{
    // The device's answer to the sample invoice (external.md §1.6).
    private const string SignResponseJson = """
        {"requestedBy":"DEMO0001","signedBy":"DEMO0001","sdcDateTime":"2025-01-15T10:30:00.000+01:00",
         "invoiceCounter":"1/1NS","invoiceCounterExtension":"NS","invoiceNumber":"DEMO0001-DEMO0001-1",
         "totalCounter":1,"transactionTypeCounter":1,"totalAmount":230.00,
         "taxItems":[{"label":"A","categoryName":"VAT","categoryType":0,"rate":20.00,"amount":20.0000},
                     {"label":"B","categoryName":"VAT","categoryType":0,"rate":10.00,"amount":10.0000}],
         "verificationUrl":"http://localhost:7500/v/?vl=AbC","messages":"Success",
         "businessName":"Demo Trgovina d.o.o.","locationName":"Prodavnica 1","address":"Glavna 1","tin":"123456789","district":"Beograd"}
        """;

    /// <summary>
    /// Maps the device answer onto the API answer: BusinessName becomes OrganizationName and
    /// District becomes City. InvoiceId stays unset here, so each test sets it.
    /// </summary>
    public static IssueInvoiceResponse SampleResponse()
    {
        var r = EsirJsonSerializer.Deserialize<SignInvoiceResponse>(SignResponseJson);
        return new IssueInvoiceResponse
        {
            RequestedBy = r.RequestedBy, SignedBy = r.SignedBy, SdcDateTime = r.SdcDateTime, InvoiceCounterExtension = r.InvoiceCounterExtension,
            VerificationUrl = r.VerificationUrl, TotalCounter = r.TotalCounter, TransactionTypeCounter = r.TransactionTypeCounter,
            TotalAmount = r.TotalAmount, TaxItems = r.TaxItems, OrganizationName = r.BusinessName, Address = r.Address, City = r.District,
            Tin = r.Tin, LocationName = r.LocationName, InvoiceSentToPrinter = true
        };
    }

    /// <summary>
    /// Only settings, licence info and status are always given. The null slots are services this
    /// path must not touch, and a call on them would throw. The printer name is padded with spaces,
    /// so the receipt must come out the same with them.
    /// </summary>
    private static EsirRequestProcessor Processor(IEsirPersistenceService persistence, ISdcApiCalls sdc, IPrintingService? printing = null) =>
        new(NullLogger<EsirRequestProcessor>.Instance, sdc, persistence,
            Fake<IEsirSettingsService>.With(("GetSettings", _ => new EsirSettings { PrinterType = PrinterType.PosPrinter, PrinterName = " POS80 " })),
            null, null, printing, null,
            Fake<IEsirLicencingService>.With(("GetInfo", _ => new EsirLicenceInfo())),
            Fake<IEsirStatusService>.With(("GetStatus", _ => Task.FromResult(new EsirStatus()))),
            null, null, null, null);

    /// <summary>
    /// The same sample file FileModeTests parses, so both suites start from one request.
    /// </summary>
    private static IssueInvoiceRequest SampleRequest()
    {
        using var stream = File.OpenRead(Samples.PathOf("0004_issue_invoice.req"));
        return (IssueInvoiceRequest)new Parser(stream).Parse();
    }

    [Fact]
    public async Task SampleInvoiceIsSignedAnsweredAndPrinted()
    {
        EsirInvoice? stored = null;
        SignInvoiceRequest? signed = null;
        PrintDocument? printed = null;
        var catalogue = new List<EsirItem>();
        // The three label strings are the current tax rates. SaveInvoice captures the invoice and
        // returns 7, which becomes the answer's InvoiceId.
        var persistence = Fake<IEsirPersistenceService>.With(
            ("GetCurrentTaxRatesLabels", _ => Task.FromResult(new List<string> { "A", "B", "N" })),
            ("SaveInvoice", a => { stored = (EsirInvoice)a[0]!; return Task.FromResult(7); }),
            ("UpdateInvoice", a =>
            {
                // UpdateInvoice copies the signed fields onto the captured invoice, so
                // GetEsirInvoice later returns a signed invoice to print from.
                var r = (IssueInvoiceResponse)a[1]!;
                (stored!.RequestedBy, stored.SignedBy, stored.SdcDateTime, stored.InvoiceCounterExtension) = (r.RequestedBy, r.SignedBy, r.SdcDateTime, r.InvoiceCounterExtension);
                (stored.TotalCounter, stored.TransactionTypeCounter, stored.TotalAmount, stored.VerificationUrl) = (r.TotalCounter, r.TransactionTypeCounter, r.TotalAmount, r.VerificationUrl);
                (stored.Tin, stored.OrganizationName, stored.Address, stored.City, stored.LocationName) = (r.Tin, r.OrganizationName, r.Address, r.City, r.LocationName);
                // The tax items are copied field by field into store records, so the receipt reads
                // them from the store's type.
                stored.TaxItems = r.TaxItems!.Select(t => new EsirInvoiceTaxes { Label = t.Label, CategoryName = t.CategoryName, CategoryType = t.CategoryType, Rate = t.Rate, Amount = t.Amount }).ToArray();
                return Task.FromResult(true);
            }),
            ("GetEsirInvoice", _ => Task.FromResult(stored!)),
            ("GetItemByCode", _ => Task.FromResult<EsirItem?>(null)),
            ("AddItem", a => { catalogue.Add((EsirItem)a[0]!); return Task.CompletedTask; }));
        // Attention answers with an empty string. SignInvoice records the request and returns the
        // fixed answer.
        var sdc = Fake<ISdcApiCalls>.With(
            ("Attention", _ => Task.FromResult("")),
            ("SignInvoice", a => { signed = (SignInvoiceRequest)a[0]!; return Task.FromResult(EsirJsonSerializer.Deserialize<SignInvoiceResponse>(SignResponseJson)); }));
        var printing = Fake<IPrintingService>.With(("PrintDocument", a => { printed = (PrintDocument)a[0]!; return Task.CompletedTask; }));

        var response = await Processor(persistence, sdc, printing).IssueInvoice(SampleRequest());

        // The device gets the ESIR number and the cash less the 20.00 change; the store keeps the caller's ids and the tendered cash.
        Assert.Equal(("626/1.0", "sr-Latn-RS", 32), (signed!.Invoice.InvoiceNumber, signed.AcceptLanguages, signed.RequestId.Length));
        Assert.Equal(230.00m, signed.Invoice.Payment.Single().Amount);
        Assert.Equal(("POS-REQ-000123", "POS-000123", 250.00m), (stored!.ExternalRequestId, stored.ExternalInvoiceNumber, stored.Payment.Single().Amount));
        // Catalogue codes follow the item order of the request.
        Assert.Equal(new[] { "1001", "1002" }, catalogue.Select(i => i.Code));

        // The answer and the printed receipt are those of the samples; the receipt shows the device time in local time.
        var expected = SampleResponse();
        // 7 is the id returned by SaveInvoice.
        expected.InvoiceId = 7;
        // Assert.Equivalent compares by structure, so every field of the answer must match the
        // mapped sample, including InvoiceSentToPrinter.
        Assert.Equivalent(expected, response);
        // The fixed time in the sample receipt is replaced with the device time converted to local
        // time, so the check holds in any time zone.
        var expectedPrint = File.ReadAllText(Samples.PathOf("printdocument_sample.json")).Trim()
            .Replace("15.01.2025. 10:30:00", DateTimeOffset.Parse(response.SdcDateTime!).LocalDateTime.ToString("dd.MM.yyyy. HH:mm:ss"));
        Assert.Equal(expectedPrint, EsirJsonSerializer.Serialize(printed));
    }

    [Fact]
    public async Task VoucherMayHoldOnlyOneItem()
    {
        var persistence = Fake<IEsirPersistenceService>.With(("GetCurrentTaxRatesLabels", _ => Task.FromResult(new List<string> { "A", "B" })));
        var sdc = Fake<ISdcApiCalls>.With(("Attention", _ => Task.FromResult("")));
        var request = SampleRequest();
        // Renaming the second item this way makes the sample a two-item invoice that the validator
        // refuses.
        request.Items![1].Name = "20:Vaučer";

        // Only the label list and Attention are faked, so the refusal must come before SaveInvoice
        // or SignInvoice, which would throw NotSupportedException.
        var ex = await Assert.ThrowsAsync<EsirValidationException>(() => Processor(persistence, sdc).IssueInvoice(request));
        Assert.Equal("Jednonamesnki vaučer ne sme imati više od jedne stavke", ex.Message);
    }
}
