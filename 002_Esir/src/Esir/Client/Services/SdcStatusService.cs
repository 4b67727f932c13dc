namespace Esir.Client.Services;

/// <summary>
/// Asks the server every few seconds whether the signing device is reachable (GET Esir/Attention,
/// 200 when it is), so the invoice page can read the answer without waiting.
/// </summary>
public class SdcStatusService : ISdcStatusService
{
    private static readonly TimeSpan _Interval = TimeSpan.FromSeconds(10);
    private readonly HttpClient _HttpClient;

    public bool Attention { get; private set; }

    public SdcStatusService(HttpClient httpClient)
    {
        _HttpClient = httpClient;
        _ = Poll();
    }

    private async Task Poll()
    {
        while (true)
        {
            try
            {
                using var response = await _HttpClient.GetAsync("Esir/Attention");
                Attention = response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                Attention = false;
            }
            await Task.Delay(_Interval);
        }
    }
}
