/*
 * Sends requests to a fiscal device service under its /api/v3/ routes and turns the JSON answers
 * into typed responses. Each public call builds its URL from SdcServiceUrl, which reads the
 * current settings, and goes through SendRequest. SendRequest adds headers via
 * CreateRequestMessage and maps failures to the SdcApiCall exceptions. The HttpClient comes from
 * the factory once, at construction, for the device type set then. An empty successful body yields
 * null, or false for the licence check, rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Text.Json;
using Esir.Api.Sdc;
using System.Threading.Tasks;
using Esir.Api;
using System.Text.Json.Serialization;
using System.Net;

namespace Esir.Core;

public class SdcApiCalls : ISdcApiCalls
{
    private readonly HttpClient _HttpClient;
    private readonly ILogger<SdcApiCalls> _Logger;
    private readonly ICertificateRepo _CertificateRepo;
    private readonly IEsirSettingsService _SettingsService;
    // Read at each call, so a holder kept from before a settings change reaches the device now set.
    private EsirSettings _Settings => _SettingsService.GetSettings();
    public string SdcServiceUrl
    {
        get
        {
            if (_Settings.SdcType == SdcType.ESDC)
            {
                return $"http://{_Settings?.SdcServiceHost}:{_Settings?.SdcServicePort}";
            }
            else
            {
                return _Settings.VsdcServiceUrl;
            }
        }
    }
    private readonly string _ApiUrl = "/api/v3/";
    public SdcApiCalls(ISdcHttpClientFactory sdcHttpClientFactory, ILogger<SdcApiCalls> logger, IEsirSettingsService settingsService, ICertificateRepo certificateRepo)
    {
        _SettingsService = settingsService;
        // The client is fetched once for the type set at construction and held in a readonly
        // field, so a later SdcType change is not reflected in this client, unlike the URL and
        // headers.
        _HttpClient = sdcHttpClientFactory.CreateClient(_Settings.SdcType);
        _Logger = logger;
        _CertificateRepo = certificateRepo;

    }

    /// <summary>
    /// Posts the request text unchanged and returns the raw response body; the status code is
    /// dropped.
    /// </summary>
    public async Task<string> VerifyPin(string request)
    {
        _Logger.LogDebug("Request 'VerifyPin' started");
        var (VerifyPinResponse, StatusCode) = await SendRequest(HttpMethod.Post, SdcServiceUrl + _ApiUrl + "pin", request);
        return VerifyPinResponse;
    }

    public async Task<string> Attention()
    {
        var (AttentionResponse, StatusCode) = await SendRequest(HttpMethod.Get, SdcServiceUrl + _ApiUrl + "attention");
        return AttentionResponse;
    }

    /// <summary>
    /// Only the Invoice is serialized into the body; RequestId and AcceptLanguages travel as
    /// headers and are left out when empty.
    /// </summary>
    public async Task<SignInvoiceResponse> SignInvoice(SignInvoiceRequest request)
    {
        SignInvoiceResponse result = null;
        Dictionary<string, IEnumerable<string>> headers = new Dictionary<string, IEnumerable<string>>();
        var payload = EsirJsonSerializer.Serialize(request.Invoice);
        if (!String.IsNullOrEmpty(request.RequestId))
        {
            headers.Add("RequestId", new List<string>() { request.RequestId });
        }

        if (!String.IsNullOrEmpty(request.AcceptLanguages))
        {
            headers.Add("Accept-Language", new List<string>() { request.AcceptLanguages });
        }
        _Logger.LogDebug("Request SignInvoice started");
        var (signInvoiceResponse, statusCode) = await SendRequest(HttpMethod.Post, SdcServiceUrl + _ApiUrl + "invoices", payload, headers);

        // An empty successful body returns null; a body that fails to parse raises
        // SdcApiCallInvalidErrorException carrying the status code.
        if (!String.IsNullOrEmpty(signInvoiceResponse))
        {
            try
            {
                result = EsirJsonSerializer.Deserialize<SignInvoiceResponse>(signInvoiceResponse);
            }
            catch (Exception ex)
            {
                throw new SdcApiCallInvalidErrorException("Invalid SignInvoiceResponse. " + ex.Message, statusCode);

            }
        }
        _Logger.LogDebug("Request SignInvoice finished");
        return result;
    }

    public async Task<SignInvoiceResponse> GetLastSignedInvoice(string requestId)
    {
        SignInvoiceResponse result = null;


        _Logger.LogDebug("Request 'GetLastSignedInvoice' started");


        // The requestId is placed in the path as given, e.g. invoices/abc.
        var (GetLastInvoiceResponse, statusCode) = await SendRequest(HttpMethod.Get, SdcServiceUrl + _ApiUrl + "invoices/" + requestId);

        if (!String.IsNullOrEmpty(GetLastInvoiceResponse))
        {
            try
            {
                result = EsirJsonSerializer.Deserialize<SignInvoiceResponse>(GetLastInvoiceResponse);
            }
            catch (Exception ex)
            {
                throw new SdcApiCallInvalidErrorException("Invalid SignInvoiceResponse. " + ex.Message, statusCode);
            }
        }

        return result;
    }

    public async Task<GetStatusResponse> GetStatus()
    {
        GetStatusResponse result = null;


        _Logger.LogDebug("Request 'GetStatus' started");


        // Same handling as SignInvoice: null on an empty body, and SdcApiCallInvalidErrorException
        // on a body that does not parse.
        var (getStatusResponse, statusCode) = await SendRequest(HttpMethod.Get, SdcServiceUrl + _ApiUrl + "status");

        if (!String.IsNullOrEmpty(getStatusResponse))
        {
            try
            {
                result = EsirJsonSerializer.Deserialize<GetStatusResponse>(getStatusResponse);
            }
            catch (Exception ex)
            {
                throw new SdcApiCallInvalidErrorException("Invalid GetStatusResponse. " + ex.Message, statusCode);
            }
        }

        return result;
    }

    public async Task<GetEnvironmentParametersResponse> GetEnvironmentParameters()
    {
        GetEnvironmentParametersResponse result = null;


        _Logger.LogDebug("Request 'GetEnvironmentParameters' started");


        var (getEnvironmentParametersResponse, statusCode) = await SendRequest(HttpMethod.Get, SdcServiceUrl + _ApiUrl + "environment-parameters");

        if (!String.IsNullOrEmpty(getEnvironmentParametersResponse))
        {
            try
            {
                result = EsirJsonSerializer.Deserialize<GetEnvironmentParametersResponse>(getEnvironmentParametersResponse);
            }
            catch (Exception ex)
            {
                throw new SdcApiCallInvalidErrorException("Invalid GetEnvironmentParametersResponse. " + ex.Message, statusCode);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the body and status only for a success code. Any other status becomes
    /// SdcApiCallErrorException, and a transport failure is logged and wrapped in
    /// SdcApiCallCommunicationException. Every other exception is logged and rethrown.
    /// </summary>
    private async Task<(string, HttpStatusCode)> SendRequest(HttpMethod method, string apiRoute, string? contentString = null, IDictionary<string, IEnumerable<string>>? headers = null)
    {
        if (String.IsNullOrEmpty(contentString))
        {
            // Even GET calls carry an empty application/json body, since content is always
            // attached.
            contentString = "";
        }
        // Disposing the request message at the end of the method also disposes this content.
        HttpContent content = new StringContent(contentString, Encoding.UTF8, "application/json");
        using HttpRequestMessage httpRequestMessage = CreateRequestMessage(method, apiRoute, content, headers);
        try
        {
            using var response = await _HttpClient.SendAsync(httpRequestMessage);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                return (json, response.StatusCode);
            }

            // An error answer without a JSON error body (e.g. a service unavailable page) is still
            // the device's error, with the default message.
            ErrorResponse? error = null;
            try
            {
                error = EsirJsonSerializer.Deserialize<ErrorResponse>(await response.Content.ReadAsStringAsync());
            }
            catch (JsonException)
            {
            }
            // This throw is caught by the general handler below, so device errors are logged there
            // before being rethrown unchanged.
            throw error == null ? new SdcApiCallErrorException { HttpStatusCode = response.StatusCode } : new SdcApiCallErrorException(error, response.StatusCode);
        }
        catch (HttpRequestException httpRequestException)
        {
            _Logger.LogError(httpRequestException, $"{method} - HttpRequestException");
            throw new SdcApiCallCommunicationException(httpRequestException);
        }
        catch (Exception ex)
        {
            _Logger.LogError(ex, $"{method} - Exception");
            throw;
        }
    }

    /// <summary>
    /// The PAC header is added only for VSDC. Extra headers use TryAddWithoutValidation, so values
    /// that the typed header rules would reject are still sent.
    /// </summary>
    private HttpRequestMessage CreateRequestMessage(HttpMethod method, string uri, HttpContent content = null, IDictionary<string, IEnumerable<string>> headers = null)
    {
        HttpRequestMessage result = new HttpRequestMessage(method, uri);
        if (_Settings.SdcType == SdcType.VSDC)
        {
            result.Headers.Add("PAC", _Settings.VsdcPac);
        }
        result.Headers.Add("Accept", $"application/json");
        if (headers != null)
        {
            foreach (var h in headers)
            {
                result.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
        }
        result.Content = content;
        return result;

    }

    public async Task<bool> VerifyLicence(string request)
    {
        var result = false;


        // Posts with an empty body and reads a successful answer as a JSON boolean, so "true"
        // gives true; an empty body gives false.
        var (VerifyLicenceResponse, statusCode) = await SendRequest(HttpMethod.Post, SdcServiceUrl + _ApiUrl + "licence");

        if (!String.IsNullOrEmpty(VerifyLicenceResponse))
        {
            result = System.Text.Json.JsonSerializer.Deserialize<bool>(VerifyLicenceResponse);
        }
        return result;

    }
}
