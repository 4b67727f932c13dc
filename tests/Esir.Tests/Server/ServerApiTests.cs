/*
 * Sends HTTP requests to the server program, hosted in process by a factory that all tests in this
 * class share. Because the fixture is shared, data such as added items stays in place between
 * these tests. One test swaps in a failing report service on a derived host and leaves the shared
 * one alone.
 */
using System.Net;
using System.Net.Http.Json;
using Esir.Api;
using Esir.Api.User;
using Esir.Api.Invoice;
using Esir.Client.Services;
using Esir.Core;
using Esir.Tests.Core;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Esir.Tests.Server;

public class ServerApiTests : IClassFixture<EsirServerFactory>
{
    private readonly EsirServerFactory _Factory;
    private readonly HttpClient _Client;

    public ServerApiTests(EsirServerFactory factory)
    {
        _Factory = factory;
        // One client for the shared server, used by every test except the one with the failing
        // report service.
        _Client = factory.CreateClient();
    }

    [Fact]
    public async Task ALastAdvanceInvoiceWithoutANumberReadsAsNotFound()
    {
        // With no invoice number, the client returns null.
        Assert.Null(await new EsirApiCalls(_Client).GetLastAdvanceInvoice(null!));
    }

    [Fact]
    public async Task TheSeededAdminLogsInAndAWrongPasswordIsRefused()
    {
        // The seeded account logs in with "admin" as both username and password.
        var ok = await _Client.PostAsJsonAsync("user/Login", new User { Username = "admin", Password = "admin" });
        Assert.Equal("admin", (await ok.Content.ReadFromJsonAsync<AppUser>())!.Role);

        var refused = await _Client.PostAsJsonAsync("user/Login", new User { Username = "admin", Password = "wrong" });
        Assert.False(refused.IsSuccessStatusCode);
        // The refusal message is one of the error body's detail entries.
        Assert.Contains("Korisniku nije dozvoljen pristup", (await refused.Content.ReadFromJsonAsync<EsirErrorResponse>())!.Details!);
    }

    [Fact]
    public async Task AnItemIsAddedAndListed()
    {
        var item = new EsirItem { Code = "S1", Name = "Sok", UnitPrice = 120, MeasurementUnit = "kom", Labels = ["Ђ"] };
        (await _Client.PostAsJsonAsync("Esir/AddItem", item)).EnsureSuccessStatusCode();

        var items = await _Client.GetFromJsonAsync<List<EsirItemGrid>>("Esir/GetAllItems");
        // Other tests may add items to the same server, so the list is searched and not compared
        // whole.
        Assert.Contains(items!, i => i.Code == "S1" && i.UnitPrice == 120 && i.Labels!.Single() == "Ђ");
    }

    [Fact]
    public async Task AnInvalidItemIsAnsweredWithAnErrorResponse()
    {
        // The item has no name.
        var response = await _Client.PostAsJsonAsync("Esir/AddItem", new EsirItem { Code = "S2", UnitPrice = 1, MeasurementUnit = "kom", Labels = ["Ђ"] });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var error = await response.Content.ReadFromJsonAsync<EsirErrorResponse>();
        // An invalid item comes back as 400 with error code "04" and one detail line.
        Assert.Equal("04", error!.Code);
        Assert.Equal("Ime artikla mora biti popunjeno!", error.Details!.Single());
    }

    [Fact]
    public async Task AFailedDetailedReportIsAnsweredWithAnErrorNotAnEmptyReport()
    {
        // A derived host replaces the report service with a fake that has no member handlers;
        // using disposes that host after the test.
        using var failing = _Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton(Fake<IReportService>.With())));

        var response = await failing.CreateClient().PostAsJsonAsync("Esir/CreateDetaildDailyReport", new DetailedReportRequest { DateFrom = DateTime.Today, DateTo = DateTime.Today });

        // The failed report becomes a 500 response whose body carries an error message, not an
        // empty report.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.NotNull((await response.Content.ReadFromJsonAsync<EsirErrorResponse>())!.Message);
    }
}
