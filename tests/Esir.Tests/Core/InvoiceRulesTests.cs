/*
 * Checks the rules ModelValidator applies to an invoice against a set of current tax labels. Each
 * rule changes one field of a minimal valid sale. It also checks the licence state worked out from
 * its two dates, the error code CreateErrorResponse gives each kind of exception, and that
 * SdcApiCalls raises a device error for a failing answer whatever its body.
 */
using System.Net;
using Esir.Api;
using Esir.Api.Sdc;
using Esir.Core;
using Esir.Core.Licencing;
using Microsoft.Extensions.Logging.Abstractions;

namespace Esir.Tests.Core;

public class InvoiceRulesTests
{
    /// <summary>
    /// The current tax labels; a label outside this set is refused.
    /// </summary>
    private static readonly HashSet<string> Labels = new() { "A", "B" };

    /// <summary>
    /// A sale of one item fully paid in cash. The change is applied after it is built, so each case
    /// starts valid and breaks one rule.
    /// </summary>
    private static IssueInvoiceRequest Sale(Action<IssueInvoiceRequest>? change = null)
    {
        var request = new IssueInvoiceRequest
        {
            InvoiceType = InvoiceType.Normal, TransactionType = TransactionType.Sale,
            Items = [new InvoiceItem { Name = "Hleb", MeasurementUnit = "kom", Quantity = 1, UnitPrice = 60, TotalAmount = 60, Labels = ["A"] }],
            Payment = [new SignInvoicePayment { PaymentType = PaymentType.Cash, Amount = 60 }]
        };
        change?.Invoke(request);
        return request;
    }

    /// <summary>
    /// Each rule name selects one change in the switch below, paired with the exact message it must
    /// produce.
    /// </summary>
    public static TheoryData<string, string> Invalid => new()
    {
        { "lowercase label", "Artikal Hleb ima nepostojeću labelu a!" },
        { "label of an old rate", "Artikal Hleb ima nepostojeću labelu Ж!" },
        { "refund without buyer", "Račun refundacija mora imati popunjeno polje BuyerId!" },
        { "refund without reference", "Račun mora imati popunjen ReferendDocumentNumber!" },
        { "reference in wrong form", "Referentni broj računa nije u odgovarajućem formatu!" },
        { "tin of 8 digits", "Račun nema ispravno popunjen ID kupca: 10:12345678" },
        { "personal id of 12 digits", "Račun nema ispravno popunjen ID kupca: 11:123456789012" },
        { "buyer without type", "Račun nema ispravno popunjen ID kupca: 123456789" },
    };

    [Theory]
    [MemberData(nameof(Invalid))]
    public void InvoiceRulesRejectWithTheirMessage(string rule, string message)
    {
        var request = Sale(r =>
        {
            switch (rule)
            {
                // Labels are compared by case, so "a" does not match "A".
                case "lowercase label": r.Items![0].Labels = ["a"]; break;
                // One unknown label is enough to refuse an item that also has a valid one.
                case "label of an old rate": r.Items![0].Labels = ["A", "Ж"]; break;
                case "refund without buyer": r.TransactionType = TransactionType.Refund; break;
                // The buyer is given, so only the missing reference remains.
                case "refund without reference": r.TransactionType = TransactionType.Refund; r.BuyerId = "10:123456789"; break;
                // The middle part is shorter than in the accepted reference "DEMO0001-DEMO0001-1".
                case "reference in wrong form": r.ReferentDocumentNumber = "DEMO0001-DEMO01-1"; break;
                // Code 10 wants nine digits; the accepted refund uses nine.
                case "tin of 8 digits": r.BuyerId = "10:12345678"; break;
                // Code 11 wants thirteen digits, as the accepted "11:1234567890123" shows.
                case "personal id of 12 digits": r.BuyerId = "11:123456789012"; break;
                // An id with no code and colon is refused whatever its digits.
                case "buyer without type": r.BuyerId = "123456789"; break;
            }
        });

        Assert.False(ModelValidator.IsValid(request, out var error, Labels));
        Assert.Equal(message, error);
    }

    [Fact]
    public void InvoiceRulesAcceptValidBuyersAndReferences()
    {
        Assert.True(ModelValidator.IsValid(Sale(r => r.BuyerId = "11:1234567890123"), out _, Labels));
        // Under code 20, letters and a space are accepted.
        Assert.True(ModelValidator.IsValid(Sale(r => r.BuyerId = "20:AB 12"), out _, Labels));
        Assert.True(ModelValidator.IsValid(Sale(r =>
        {
            r.TransactionType = TransactionType.Refund;
            r.BuyerId = "10:123456789";
            r.ReferentDocumentNumber = "DEMO0001-DEMO0001-1";
        }), out _, Labels));
        // An empty label set is refused before any item is looked at, with its own message.
        Assert.False(ModelValidator.IsValid(Sale(), out var error, new HashSet<string>()));
        Assert.Equal("Esir poreske stope nisu inicijalizovane", error);
    }

    [Fact]
    public void LicenceStateFollowsItsDates()
    {
        var now = new DateTime(2025, 6, 1);
        // Dates are built relative to now, so the result depends only on the day offsets.
        EsirLicenceInfo Licence(int activeDays, int validDays) =>
            new() { LicenceKey = "KEY", LicenceActiveUntil = now.AddDays(activeDays), LicenceValidUntil = now.AddDays(validDays) };

        // Without a licence key the state is Unassigned.
        Assert.Equal(EsirLicenceState.Unassigned, new EsirLicenceInfo().GetState(now));
        Assert.Equal(EsirLicenceState.Valid, Licence(30, 10).GetState(now));
        // A valid-until date equal to now still counts as Valid.
        Assert.Equal(EsirLicenceState.Valid, Licence(30, 0).GetState(now));
        // Past valid-until but before active-until gives ValidAndExpiring.
        Assert.Equal(EsirLicenceState.ValidAndExpiring, Licence(30, -1).GetState(now));
        // With both dates past, the state is Expired.
        Assert.Equal(EsirLicenceState.Expired, Licence(-1, -10).GetState(now));
    }

    [Fact]
    public void ErrorResponsesCarryTheCodeOfTheirCause()
    {
        // Every service is null, so CreateErrorResponse works without any of them.
        var processor = new EsirRequestProcessor(NullLogger<EsirRequestProcessor>.Instance, null, null, null, null, null, null, null, null, null, null, null, null, null);
        var sdcError = new SdcApiCallErrorException(new ErrorResponse
        {
            Message = "Unknown tax label 'X'",
            ModelState = [new ErrorDetail("items[0].labels", "Unknown tax label 'X'", "second")]
        });

        var parser = processor.CreateErrorResponse(new ParserException("Expected: Eof"));
        var invalid = processor.CreateErrorResponse(new SdcApiCallInvalidErrorException("Invalid", HttpStatusCode.OK));
        var device = processor.CreateErrorResponse(sdcError);
        var licence = processor.CreateErrorResponse(new EsirInvalidLicenceException("Neispravna licenca"));
        var other = processor.CreateErrorResponse(new Exception("outer", new Exception("inner")));

        // Codes: 01 parser, 02 unsupported device answer, 03 device error, 04 anything else, 05
        // licence.
        Assert.Equal(("01", "Parsing file data error"), (parser.Code, parser.Message));
        Assert.Equal(("02", "Sdc server unsupported error! Http status code: OK"), (invalid.Code, invalid.Message));
        Assert.Equal(("03", "Sdc error"), (device.Code, device.Message));
        // A detail is the field, a colon and its messages joined by ";".
        Assert.Equal(new[] { "items[0].labels: Unknown tax label 'X';second" }, device.Details);
        Assert.Equal("05", licence.Code);
        Assert.Equal(("04", "Internal Server Exception"), (other.Code, other.Message));
        // For other exceptions, the details are the messages of the exception chain joined by
        // newlines.
        Assert.Equal(new[] { "outer" + Environment.NewLine + "inner" }, other.Details);
    }

    /// <summary>
    /// Answers every request with the same status and body.
    /// </summary>
    private class Answer(HttpStatusCode status, string body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
    }

    /// <summary>
    /// An HTML body and a JSON body without field errors must both raise SdcApiCallErrorException
    /// carrying the HTTP status.
    /// </summary>
    [Theory]
    [InlineData("<html>Service Unavailable</html>")]
    [InlineData("{\"message\":\"Busy\"}")]
    public async Task ADeviceErrorWithoutAJsonErrorBodyIsStillADeviceError(string body)
    {
        // These settings select ESDC at a local host and port.
        var settings = Fake<IEsirSettingsService>.With(("GetSettings", _ => new Esir.Core.Models.EsirSettings { SdcType = SdcType.ESDC, SdcServiceHost = "localhost", SdcServicePort = 7500 }));
        // The factory fake hands out a client that always answers 503 with the given body.
        var sdc = new SdcApiCalls(Fake<ISdcHttpClientFactory>.With(("CreateClient", _ => new HttpClient(new Answer(HttpStatusCode.ServiceUnavailable, body)))),
            NullLogger<SdcApiCalls>.Instance, settings, null!);

        var error = await Assert.ThrowsAsync<SdcApiCallErrorException>(() => sdc.VerifyPin("1234"));

        Assert.Equal(HttpStatusCode.ServiceUnavailable, error.HttpStatusCode);
    }
}
