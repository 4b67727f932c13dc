/*
 * Forwards printing requests to a separate printing service over HTTP, reading host and port from
 * the settings service on every call, so a settings change applies to the next request.
 * PrintDocument posts a document as UTF-8 JSON, PrintingServiceAttention sends a GET, and
 * GetPrinters fetches and deserializes the printer list. The HttpClient is injected and shared by
 * all three calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Esir.Api;
using Esir.Core.Printer.Documents;
using Microsoft.Extensions.Logging;
namespace Esir.Core
{
    public class PrintingService : IPrintingService
    {
        private readonly HttpClient _HttpClient;
        private readonly IEsirSettingsService _EsirSettings;

        private readonly ILogger<PrintingService> _Logger;

        public PrintingService(HttpClient httpClient, IEsirSettingsService esirSettings, ILogger<PrintingService> logger)
        {
            _HttpClient = httpClient;
            _EsirSettings = esirSettings;
            _Logger = logger;
        }

        public async Task PrintDocument(PrintDocument printDocument)
        {
            var settings = _EsirSettings.GetSettings();
            var request = new HttpRequestMessage(HttpMethod.Post, $"http://{settings.PrintingServiceHost}:{settings.PrintingServicePort}/printing/PrintDocument");
            // A null document is still posted, just with no body.
            if (printDocument != null)
            {
                var printJson = EsirJsonSerializer.Serialize(printDocument);
                request.Content = new StringContent(printJson, Encoding.UTF8, "application/json");
            }

            _Logger.LogDebug($"Document sent to printing service printer ({printDocument?.PrinterName}) requested");
            // The response is awaited but its status is not read; only exceptions thrown by
            // SendAsync reach the caller.
            await _HttpClient.SendAsync(request);
            _Logger.LogDebug($"Document sent to printing service printer response received");
        }

        public async Task PrintingServiceAttention()
        {
            var settings = _EsirSettings.GetSettings();
            var request = new HttpRequestMessage(HttpMethod.Get, $"http://{settings.PrintingServiceHost}:{settings.PrintingServicePort}/printing/Attention");
            await _HttpClient.SendAsync(request);
        }

        public async Task<IEnumerable<PrinterInfo>> GetPrinters()
        {
            // Starts empty, so a non-success reply returns an empty list after the error is logged
            // instead of throwing.
            var printers = new List<PrinterInfo>();

            var settings = _EsirSettings.GetSettings();
            var request = new HttpRequestMessage(HttpMethod.Get, $"http://{settings.PrintingServiceHost}:{settings.PrintingServicePort}/printing/GetPrinters");
            _Logger.LogDebug($"Get list of printers requested");
            var response = await _HttpClient.SendAsync(request);
            // The body is read before the status check so it can be logged when the call fails.
            var responseStringContent = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                printers = EsirJsonSerializer.Deserialize<IEnumerable<PrinterInfo>>(responseStringContent).ToList();
            }
            else
            {
                _Logger.LogError("Invalid list of printers response: " + responseStringContent);
            }

            _Logger.LogDebug($"Get list of printers finished");

            return printers;
        }
    }
}
