// Stands in for the outside fiscal signing device (SDC) that Esir.Core's SdcApiCalls reaches at
// http://localhost:7500/api/v3/ (override with --urls). Counters and signed invoices are kept in Sdc:StateFile.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Esir.Api.Sdc;
using SdcService;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();

// The same options as Esir.Core's EsirJsonSerializer: camelCase, case-insensitive, enums as names.
var jsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };
jsonOptions.Converters.Add(new JsonStringEnumConverter());
var settings = builder.Configuration.GetSection("Sdc").Get<SdcSettings>() ?? new SdcSettings();
var device = new SdcDevice(settings, jsonOptions);

static async Task<string> ReadBody(HttpRequest request) => await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
static IResult Answer(int statusCode, string json) => Results.Content(json, "application/json", Encoding.UTF8, statusCode);

var api = app.MapGroup("/api/v3");
api.MapGet("/attention", () => Results.Ok());
api.MapGet("/status", () => Results.Json(device.GetStatus(), jsonOptions));
api.MapPost("/pin", async (HttpRequest request) => Results.Json(device.VerifyPin(await ReadBody(request)), jsonOptions));
api.MapPost("/invoices", async (HttpRequest request) =>
{
    var (statusCode, json) = device.Sign(request.Headers["RequestId"].ToString(), await ReadBody(request));
    return Answer(statusCode, json);
});
api.MapGet("/invoices/{requestId}", (string requestId) =>
    device.GetSigned(requestId) is { } json ? Answer(200, json)
        : Answer(404, device.Error("Račun nije pronađen", "requestId", $"Nema potpisanog računa za '{requestId}'")));
api.MapGet("/environment-parameters", (HttpRequest request) =>
{
    var root = $"{request.Scheme}://{request.Host}/";
    return Results.Json(new GetEnvironmentParametersResponse
    {
        OrganizationName = settings.BusinessName,
        ServerTimeZone = TimeZoneInfo.Local.Id,
        Street = settings.Address,
        City = settings.District,
        Country = "RS",
        Endpoints = new Esir.Api.Sdc.Endpoint { TaxpayerAdminPortal = root, TaxCoreApi = root, VSDC = root, Root = root },
        EnvironmentName = "SdcService",
        NTPServer = "localhost",
        SupportedLanguages = ["sr-Latn-RS"]
    }, jsonOptions);
});
api.MapPost("/licence", () => Results.Json(false));

app.Run();
