using System.Net;
using System.Net.Http.Json;
using System.Text;
using Esir.Api;
using Esir.Api.User;
using Esir.Tests.Server;

namespace Esir.Tests.Pages;

/// <summary>
/// The calls the items, payment types and users pages make, through the server's HTTP API.
/// </summary>
public class PagesACatalogueTests : IClassFixture<EsirServerFactory>
{
    private readonly HttpClient _Client;

    public PagesACatalogueTests(EsirServerFactory factory)
    {
        _Client = factory.CreateClient();
    }

    private async Task<HttpResponseMessage> ImportCsv(byte[] data) =>
        await _Client.PostAsJsonAsync("Esir/ImportItemsCsv", new FileChunk { Data = data, FileNameNoPath = "Export-1.csv" });

    [Fact]
    public async Task ExportedItemsCsvIsCompleteWhenAnsweredAndImportsBackUnchanged()
    {
        var item = new EsirItem { Code = "PA1", Name = "Voda", Gtin = "86000000000419", UnitPrice = 45.5m, MeasurementUnit = "kom", Labels = ["Ђ", "Е"] };
        (await _Client.PostAsJsonAsync("Esir/AddItem", item)).EnsureSuccessStatusCode();

        var csv = await _Client.GetByteArrayAsync("Esir/ExportToCsv");
        Assert.Contains("86000000000419;Voda;PA1;45.5;kom;Ђ|Е;;", Encoding.UTF8.GetString(csv).Split('\n').Select(l => l.TrimEnd('\r')));

        (await _Client.GetAsync("Esir/DeleteAllItems")).EnsureSuccessStatusCode();
        (await ImportCsv(csv)).EnsureSuccessStatusCode();
        var back = (await _Client.GetFromJsonAsync<List<EsirItemGrid>>("Esir/GetAllItems"))!.Single(i => i.Code == "PA1");
        Assert.Equal(("86000000000419", "Voda", 45.5m, "Ђ|Е"), (back.Gtin, back.Name, back.UnitPrice, string.Join("|", back.Labels!)));
    }

    [Fact]
    public async Task ACsvRowWithoutATaxLabelIsRefused()
    {
        var response = await ImportCsv(Encoding.UTF8.GetBytes("Gtin;Name;Code;UnitPrice;MeasurementUnit;Labels;ExternalId\n;Caj;PA2;75;kom;;\n"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Artikal mora imati poresku stopu!", (await response.Content.ReadFromJsonAsync<EsirErrorResponse>())!.Details!.Single());
        Assert.DoesNotContain((await _Client.GetFromJsonAsync<List<EsirItemGrid>>("Esir/GetAllItems"))!, i => i.Code == "PA2");
    }

    [Fact]
    public async Task APaymentTypeWithoutANameIsRefused()
    {
        var response = await _Client.PostAsJsonAsync("Esir/AddPaymentType", new EsirPaymentType { PaymentId = "PA1", Name = "", FiskalId = 3 });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Naziv načina plaćanja mora biti popunjen!", (await response.Content.ReadFromJsonAsync<EsirErrorResponse>())!.Details!.Single());
    }

    [Fact]
    public async Task ADeactivatedUserCannotLogIn()
    {
        var user = new User { Username = "pa", Password = "tajna", Name = "Pera", OperatorCode = "op", Active = true };
        (await _Client.PostAsJsonAsync("User/CreateUser", user)).EnsureSuccessStatusCode();
        (await _Client.PostAsJsonAsync("user/Login", user)).EnsureSuccessStatusCode();

        var stored = (await (await _Client.PostAsJsonAsync("User/GetUserByName", "pa")).Content.ReadFromJsonAsync<UserDTO>())!;
        stored.Active = false;
        (await _Client.PostAsJsonAsync("User/UpdateUser", stored)).EnsureSuccessStatusCode();

        var refused = await _Client.PostAsJsonAsync("user/Login", user);
        Assert.False(refused.IsSuccessStatusCode);
        Assert.Contains("Korisniku nije dozvoljen pristup", (await refused.Content.ReadFromJsonAsync<EsirErrorResponse>())!.Details!);
    }
}
