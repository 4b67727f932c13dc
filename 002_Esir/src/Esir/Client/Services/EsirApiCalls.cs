/*
 * Turns each IEsirApiCalls method into one HTTP request on the scoped HttpClient, whose base
 * address is the page's own origin, so the routes here are relative. Every request goes through
 * SendRequest. From there Send discards the answer, Read<T> decodes JSON and ReadText gives a
 * string, and each passes an error status to EnsureSuccess, which builds the exception text with
 * ErrorMessage. ExportSaleOverviewToExcel and PrintingServiceAttention check the status themselves
 * and never reach EnsureSuccess. All bodies are written and read with the shared _JsonOptions.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.User;
using TaxRateGroup = Esir.Api.Sdc.TaxRateGroup;

namespace Esir.Client.Services;

/// <summary>
/// Calls the server's Esir/{action} and User/{action} routes. Where the page's name for a call
/// differs from the server action, the route below is the one the server has. A refused call
/// throws with the message and details of the server's EsirErrorResponse.
/// </summary>
public class EsirApiCalls : IEsirApiCalls
{
    /// <summary>
    /// Web defaults write camelCase names and match names without regard to case when reading. The
    /// converter writes enums by name, so Refund is sent as "Refund" rather than 1, and a number
    /// that comes back for an enum is still accepted.
    /// </summary>
    private static readonly JsonSerializerOptions _JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Comes from the DI scope and is never disposed by this class.
    /// </summary>
    private readonly HttpClient _HttpClient;

    public EsirApiCalls(HttpClient httpClient)
    {
        _HttpClient = httpClient;
    }

    public Task AddEsirItem(EsirItem item) => Send(HttpMethod.Post, "Esir/AddItem", item);
    public Task AddPaymentType(EsirPaymentType paymentType) => Send(HttpMethod.Post, "Esir/AddPaymentType", paymentType);
    public Task<string> CheckIsInvoiceSigned(CheckIsInvoiceSignedRequest request) => ReadText("Esir/CheckIsInvoiceSigned", request);
    public Task CreatetMeasurementUnit(MeasurementUnitDTO measurementUnit) => Send(HttpMethod.Post, "Esir/CreateMeasurementUnit", measurementUnit);
    public Task DeleteAllItems() => Send(HttpMethod.Get, "Esir/DeleteAllItems");
    /// <summary>
    /// This is a DELETE that still carries a JSON body: id 7 is sent as the body 7, not in the
    /// route.
    /// </summary>
    public Task DeleteMeasurmentUnit(int id) => Send(HttpMethod.Delete, "Esir/DeleteMeasurmentUnit", id);
    public Task DeletePaymentType(int id) => Send(HttpMethod.Post, "Esir/DeletePaymentType", id);
    public Task DeleteUser(int id) => Send(HttpMethod.Post, "User/DeleteUser", id);

    /// <summary>
    /// The xlsx file's bytes, or null when the server could not make it.
    /// </summary>
    public async Task<byte[]?> ExportSaleOverviewToExcel(EsirSaleOverviewRequest request)
    {
        // Disposed when the method returns, after the bytes have been read, so the content stays
        // readable until then.
        using var response = await SendRequest(HttpMethod.Post, "Esir/ExportSaleOverviewToExcel", request);
        // An error status skips EnsureSuccess, so its body is dropped and the caller gets only
        // null.
        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
    }

    public Task ExportToCsv() => Send(HttpMethod.Get, "Esir/ExportToCsv");
    public Task<AdvanceInvoiceInfoDTO> GetAdvanceInvoiceInfoByRefDocNumber(string referentDocNumber) => Read<AdvanceInvoiceInfoDTO>(HttpMethod.Post, "Esir/GetAdvanceInvoiceInfoByRefDocNumber", referentDocNumber);
    public Task<List<EsirPaymentType>> GetAllPaymentTypes() => Read<List<EsirPaymentType>>(HttpMethod.Get, "Esir/GetAllPaymentTypes");
    public Task<List<UserDTO>> GetAllUsers() => Read<List<UserDTO>>(HttpMethod.Get, "User/GetAllUsers");
    public Task<TaxRateGroup[]?> GetAndSaveTaxRates() => Read<TaxRateGroup[]>(HttpMethod.Get, "Esir/GetAndSaveTaxRates");
    public Task<EsirInvoiceDetailedReport> GetCashierReport(CashierReportParameters parameters) => Read<EsirInvoiceDetailedReport>(HttpMethod.Post, "Esir/CreateCashierReport", parameters);
    public Task<IEnumerable<CertificateInfo>> GetCertificates() => Read<IEnumerable<CertificateInfo>>(HttpMethod.Get, "Esir/GetCertificates");
    public Task<TaxRateGroup> GetCurrentTaxRates() => Read<TaxRateGroup>(HttpMethod.Get, "Esir/GetCurrentTaxRates");
    public Task<EsirInvoiceDetailedReport> GetDailyDetailedReport(DetailedReportRequest request) => Read<EsirInvoiceDetailedReport>(HttpMethod.Post, "Esir/CreateDetaildDailyReport", request);

    /// <summary>
    /// The invoice as the issue page reloads it (server action GetEsirInvoicePreview); null when
    /// the server does not find it.
    /// </summary>
    public Task<EsirInvoicePreview?> GetEsirInvoice(int invoiceId) => Read<EsirInvoicePreview>(HttpMethod.Post, "Esir/GetEsirInvoicePreview", invoiceId, notFoundIsNull: true);

    /// <summary>
    /// The invoice as printed (server action GetEsirInvoice); its 204 for an unknown id reads as
    /// null.
    /// </summary>
    public Task<EsirInvoicePrint?> GetEsirInvoicePrint(int invoiceId) => Read<EsirInvoicePrint>(HttpMethod.Post, "Esir/GetEsirInvoice", invoiceId);

    public Task<EsirItem> GetEsirItem(int id) => Read<EsirItem>(HttpMethod.Post, "Esir/GetItemById", id);
    public Task<List<EsirItemGrid>> GetEsirItems() => Read<List<EsirItemGrid>>(HttpMethod.Get, "Esir/GetAllItems");
    public Task<List<EsirSaleOverview>> GetEsirSaleOverview(EsirSaleOverviewRequest request) => Read<List<EsirSaleOverview>>(HttpMethod.Post, "Esir/GetEsirSaleOverview", request);
    public Task<List<EsirItemGrid>> GetInvoiceItems(int invoiceId) => Read<List<EsirItemGrid>>(HttpMethod.Post, "Esir/GetInvoiceItems", invoiceId);
    public Task<LastAdvanceInvoice?> GetLastAdvanceInvoice(string invoiceNumber) => Read<LastAdvanceInvoice>(HttpMethod.Post, "Esir/GetLastAdvanceInvoice", invoiceNumber, notFoundIsNull: true);
    /// <summary>
    /// A null id is still posted, as the JSON body null.
    /// </summary>
    public Task<MeasurementUnitDTO> GetMeasurementUnit(int? id) => Read<MeasurementUnitDTO>(HttpMethod.Post, "Esir/GetMeasurmentUnit", id);
    public Task<List<MeasurementUnitDTO>> GetMeasurementUnits() => Read<List<MeasurementUnitDTO>>(HttpMethod.Get, "Esir/GetMeasurmentUnits");
    public Task<List<IssuePaymentTypesGrid>> GetPaymentTypesById(int invoiceId) => Read<List<IssuePaymentTypesGrid>>(HttpMethod.Post, "Esir/GetPaymentTypesById", invoiceId);
    public Task<PeriodicItemsReportModel> GetPeriodicItemsReport(PeriodicDate periodicDate) => Read<PeriodicItemsReportModel>(HttpMethod.Post, "Esir/GetPeriodicItemsReport", periodicDate);
    /// <summary>
    /// Interpolation puts the enum's name in the route without going through _JsonOptions, and the
    /// GET carries no body. Standard gives Esir/GetPrinters/Standard.
    /// </summary>
    public Task<IEnumerable<PrinterInfo>> GetPrinters(PrinterType printerType) => Read<IEnumerable<PrinterInfo>>(HttpMethod.Get, $"Esir/GetPrinters/{printerType}");
    public Task<EsirSettings> GetSettings() => Read<EsirSettings>(HttpMethod.Get, "Esir/GetSettings");
    public Task<EsirStatus> GetStatus() => Read<EsirStatus>(HttpMethod.Get, "Esir/GetStatus");
    public Task<TaxRateGroup[]?> GetTaxRates() => Read<TaxRateGroup[]>(HttpMethod.Get, "Esir/GetTaxRates");
    public Task<List<IssueTaxRatesGrid>> GetTaxRatesById(int invoiceId) => Read<List<IssueTaxRatesGrid>>(HttpMethod.Post, "Esir/GetTaxRatesById", invoiceId);
    public Task<UserDTO> GetUser(string username) => Read<UserDTO>(HttpMethod.Post, "User/GetUserByName", username);
    public Task<List<UserDTO>> GetUsers(UserFilters filters) => Read<List<UserDTO>>(HttpMethod.Post, "User/GetUsers", filters);
    /// <summary>
    /// Read's default for decimal is 0, so an empty success body gives 0, not null.
    /// </summary>
    public Task<decimal> GetVoucherRemainingAmount(string invoiceNumber) => Read<decimal>(HttpMethod.Post, "Esir/GetVoucherRemainingAmount", invoiceNumber);
    public Task ImportExcel(FileChunk fileChunk) => Send(HttpMethod.Post, "Esir/ImportExcel", fileChunk);
    public Task ImportItemsCsv(FileChunk fileChunk) => Send(HttpMethod.Post, "Esir/ImportItemsCsv", fileChunk);
    public Task<IssueInvoiceResponse> IssueInvoice(IssueInvoiceRequest request) => Read<IssueInvoiceResponse>(HttpMethod.Post, "Esir/IssueInvoice", request);
    public Task PrintCashierReport(CashierReportParameters parameters) => Send(HttpMethod.Post, "Esir/PrintCashierReport", parameters);
    public Task PrintDailyReport(DateTime date) => Send(HttpMethod.Post, "Esir/PrintDailyReport", date);
    public Task PrintInvoice(int invoiceId) => Send(HttpMethod.Post, "Esir/PrintDocument", invoiceId);
    public Task PrintPeriodicReport(PeriodicDate periodicDate) => Send(HttpMethod.Post, "Esir/PrintPeriodicReport", periodicDate);

    /// <summary>
    /// The server answers 200 with no body when the printing service is up, an error status
    /// otherwise.
    /// </summary>
    public async Task<bool> PrintingServiceAttention()
    {
        using var response = await SendRequest(HttpMethod.Get, "Esir/PrintingServiceAttention", null);
        // Any 2xx status counts as up. A connection failure still throws from SendAsync instead of
        // giving false.
        return response.IsSuccessStatusCode;
    }

    public Task RemoveEsirItem(int id) => Send(HttpMethod.Post, "Esir/DeleteItem", id);
    public Task<List<EsirInvoiceView>> SearchInvoices(EsirInvoiceFilters filters) => Read<List<EsirInvoiceView>>(HttpMethod.Post, "Esir/SearchInvoices", filters);
    public Task UpdateEsirItem(EsirItem item) => Send(HttpMethod.Post, "Esir/UpdateItem", item);
    public Task UpdateMeasurementUnit(MeasurementUnitDTO measurementUnit) => Send(HttpMethod.Post, "Esir/UpdateMeasurementUnit", measurementUnit);
    public Task UpdatePaymentType(EsirPaymentType paymentType) => Send(HttpMethod.Post, "Esir/UpdatePaymentType", paymentType);
    public Task UpdateSettings(EsirSettings settings) => Send(HttpMethod.Post, "Esir/UpdateSettings", settings);
    public Task UpdateUser(UserDTO user) => Send(HttpMethod.Post, "User/UpdateUser", user);
    // The server passes the device's JSON string ("0100" with its quotes) on as plain text.
    public async Task<string> VerifyPin(string pin) => (await ReadText("Esir/VerifyPin", pin))?.Trim('"');

    /// <summary>
    /// The text to show for a refused call: the EsirErrorResponse's message followed by its
    /// details, or the body as it came when it is not one.
    /// </summary>
    public static string ErrorMessage(string body)
    {
        EsirErrorResponse? error = null;
        // A body that is not JSON, such as plain text or an HTML error page, throws JsonException.
        // It is caught here so the raw body is shown instead.
        try
        {
            error = JsonSerializer.Deserialize<EsirErrorResponse>(body, _JsonOptions);
        }
        catch (JsonException)
        {
        }
        // Also covers JSON that parses but has no message, such as {} or the literal null.
        if (string.IsNullOrEmpty(error?.Message))
            return body;
        // Message "Item invalid" with details "Name empty" and "Price zero" gives "Item invalid:
        // Name empty; Price zero". Null or empty details give the message alone.
        return error.Details is { Length: > 0 } details ? $"{error.Message}: {string.Join("; ", details)}" : error.Message;
    }

    /// <summary>
    /// GET goes without a body; every other call carries its argument as JSON, DELETE included.
    /// </summary>
    private async Task<HttpResponseMessage> SendRequest(HttpMethod method, string uri, object? body)
    {
        // Disposing the request after SendAsync returns also disposes its content. The response is
        // a separate object, which the caller owns and disposes.
        using var request = new HttpRequestMessage(method, uri);
        // GET ignores the body even when one is passed, so GET calls must put their argument in
        // the route.
        if (method != HttpMethod.Get)
        {
            // Every other method gets a body even when the argument is null, which is sent as
            // null. A string argument is sent with its quotes, so VerifyPin("1234") posts "1234"
            // quoted.
            request.Content = new StringContent(JsonSerializer.Serialize(body, _JsonOptions), Encoding.UTF8, "application/json");
        }
        return await _HttpClient.SendAsync(request);
    }

    /// <summary>
    /// Used by calls with no result; the body of a success response is never read.
    /// </summary>
    private async Task Send(HttpMethod method, string uri, object? body = null)
    {
        using var response = await SendRequest(method, uri, body);
        await EnsureSuccess(response);
    }

    /// <summary>
    /// An empty answer (204) reads as default; so does 404 where the server uses it for "not
    /// found".
    /// </summary>
    private async Task<T?> Read<T>(HttpMethod method, string uri, object? body = null, bool notFoundIsNull = false)
    {
        using var response = await SendRequest(method, uri, body);
        // Checked before EnsureSuccess, which would otherwise throw on 404. Only GetEsirInvoice
        // and GetLastAdvanceInvoice opt in, so for every other call a 404 throws like any error
        // status.
        if (notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound)
            return default;
        await EnsureSuccess(response);
        var json = await response.Content.ReadAsStringAsync();
        // A 204 has empty content and so yields default: null for classes and arrays.
        return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, _JsonOptions);
    }

    /// <summary>
    /// A string result comes as plain text or as a JSON string; both give the bare value.
    /// </summary>
    private async Task<string> ReadText(string uri, object body)
    {
        // Always a POST, and both callers pass a body.
        using var response = await SendRequest(HttpMethod.Post, uri, body);
        await EnsureSuccess(response);
        var text = await response.Content.ReadAsStringAsync();
        // The content type decides, not the text. A type ending in json turns "0100" into 0100,
        // while text/plain is returned untouched, quotes included.
        return response.Content.Headers.ContentType?.MediaType?.EndsWith("json") == true
            ? JsonSerializer.Deserialize<string>(text, _JsonOptions)
            : text;
    }

    private static async Task EnsureSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
            return;
        var body = await response.Content.ReadAsStringAsync();
        // A blank error body falls back to the status line, such as 500 Internal Server Error.
        // Otherwise ErrorMessage reads the body.
        var message = string.IsNullOrWhiteSpace(body) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : ErrorMessage(body);
        // The status code is kept in the exception's StatusCode, so callers can tell 401 from 400
        // without parsing the message.
        throw new HttpRequestException(message, null, response.StatusCode);
    }
}
