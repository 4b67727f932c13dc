/*
 * Runs EsirApiCalls against a recording HttpMessageHandler and checks the method, path and body
 * each call sends. It also checks how each reply is read: not-found and no-content as null, enum
 * names in any case, an error body turned into the exception message, and a PIN answer sent as
 * plain text or as JSON. FakeHandler is settable, so one test can change the status or body
 * between calls.
 */
using System.Net;
using System.Text;
using Esir.Api;
using Esir.Client.Services;

namespace Esir.Tests.Client;

/// <summary>
/// The client's API calls against the server routes they must reach.
/// </summary>
public class EsirApiCallsTests
{
    /// <summary>
    /// The preview call posts to GetEsirInvoicePreview and the print call to GetEsirInvoice. Both
    /// send the id as the body, and both read 404 and 204 as null.
    /// </summary>
    [Fact]
    public async Task InvoiceCallsGoToTheServersSwappedActionsAndReadNotFoundAsNull()
    {
        var handler = new FakeHandler(HttpStatusCode.NotFound);
        var calls = Create(handler);

        Assert.Null(await calls.GetEsirInvoice(3));
        Assert.Equal("POST /Esir/GetEsirInvoicePreview 3", handler.Requests.Single());

        // The same handler is reused for the second call, so Requests.Last is the call just made.
        handler.Status = HttpStatusCode.NoContent;
        Assert.Null(await calls.GetEsirInvoicePrint(3));
        Assert.Equal("POST /Esir/GetEsirInvoice 3", handler.Requests.Last());
    }

    [Fact]
    public async Task DeleteOfAMeasurementUnitCarriesTheIdAsBody()
    {
        var handler = new FakeHandler(HttpStatusCode.OK);

        // The id goes in the body of the DELETE, not in the route.
        await Create(handler).DeleteMeasurmentUnit(7);

        Assert.Equal("DELETE /Esir/DeleteMeasurmentUnit 7", handler.Requests.Single());
    }

    [Fact]
    public async Task PrinterTypeGoesInTheRouteAndEnumsAreReadAsNames()
    {
        var handler = new FakeHandler(HttpStatusCode.OK, """[{"name":"Kasa"}]""");

        var printers = await Create(handler).GetPrinters(PrinterType.PosPrinter);

        // The trailing space is the empty body in the recorded line; a GET carries no content.
        Assert.Equal("GET /Esir/GetPrinters/PosPrinter ", handler.Requests.Single());
        Assert.Equal("Kasa", printers.Single().Name);

        handler.Body = """{"licenceState":"valid"}""";
        // The licence state arrives in lower case, so enum names are matched without regard to
        // case.
        Assert.Equal(EsirLicenceState.Valid, (await Create(handler).GetStatus()).LicenceState);
    }

    [Fact]
    public async Task RefusalShowsTheServersMessageAndDetails()
    {
        var handler = new FakeHandler(HttpStatusCode.InternalServerError,
            """{"message":"Sdc error","details":["PIN: 2100","Kartica"],"code":"03"}""");

        // The error code "03" is left out of the message. Only the server's message and its
        // details appear.
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => Create(handler).IssueInvoice(new IssueInvoiceRequest()));

        // The message is the server's message, a colon and then the details joined by "; ".
        Assert.Equal("Sdc error: PIN: 2100; Kartica", error.Message);
        Assert.StartsWith("POST /Esir/IssueInvoice {", handler.Requests.Single());
    }

    /// <summary>
    /// A plain-text body and a JSON string body must both come back as the bare code, without
    /// quotes.
    /// </summary>
    [Theory]
    [InlineData("0100", "text/plain")]
    [InlineData("\"0100\"", "application/json")]
    public async Task PinAnswerIsTheBareCodeWhetherTextOrJson(string body, string mediaType)
    {
        var handler = new FakeHandler(HttpStatusCode.OK, body, mediaType);

        Assert.Equal("0100", await Create(handler).VerifyPin("1234"));
        // The PIN itself is sent as a JSON string.
        Assert.Equal("POST /Esir/VerifyPin \"1234\"", handler.Requests.Single());
    }

    /// <summary>
    /// The base address only fixes the host; the tests check the path alone.
    /// </summary>
    private static EsirApiCalls Create(FakeHandler handler)
        => new(new HttpClient(handler) { BaseAddress = new Uri("http://localhost:7550/") });

    /// <summary>
    /// Records each request as "METHOD /path body" and answers with the set status and body.
    /// </summary>
    private sealed class FakeHandler(HttpStatusCode status, string body = "", string mediaType = "application/json") : HttpMessageHandler
    {
        /// <summary>
        /// Settable, so a test can change the answer for its next call on the same handler.
        /// </summary>
        public HttpStatusCode Status { get; set; } = status;
        public string Body { get; set; } = body;
        public List<string> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A request without content is recorded with an empty body, which leaves the trailing
            // space seen in the GET check.
            var content = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add($"{request.Method} {request.RequestUri!.AbsolutePath} {content}");
            // Every request gets the same status and body until a test changes them.
            return new HttpResponseMessage(Status) { Content = new StringContent(Body, Encoding.UTF8, mediaType) };
        }
    }
}
