/*
 * Supplies the HttpClient for the fiscal device type. ESDC gets the named "sdcServer" client from
 * IHttpClientFactory on every call. VSDC gets a client whose handler carries the certificate found
 * by the thumbprint in settings. The last client, its type and its thumbprint are kept in fields,
 * and a VSDC client is reused only while the type stays VSDC and the thumbprint is unchanged.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using Esir.Api;

namespace Esir.Core;

public class SdcHttpClientFactory : ISdcHttpClientFactory
{
    private readonly ILogger<SdcHttpClientFactory> _Logger;
    private readonly IHttpClientFactory _HttpClientFactory;
    private readonly ICertificateRepo _CertificateRepo;
    private readonly IEsirSettingsService _SettingsService;
    private string _CertificateThumb;

    private HttpClient? _HttpClient;
    private Esir.Api.SdcType _currentSdcType;
    public SdcHttpClientFactory(ILogger<SdcHttpClientFactory> logger, IHttpClientFactory httpClientFactory, ICertificateRepo certificateRepo, IEsirSettingsService settingsService)
    {
        _Logger = logger;
        _HttpClientFactory = httpClientFactory;
        _CertificateRepo = certificateRepo;
        _SettingsService = settingsService;
        _CertificateThumb = settingsService.GetSettings().VsdcCertificateThumb;
    }
    public HttpClient CreateClient(SdcType sdcType)
    {
        if (sdcType == SdcType.ESDC)
        {
            _HttpClient = _HttpClientFactory.CreateClient("sdcServer");
            // Clearing the thumbprint, together with the type set below, makes the next VSDC
            // request build a new client.
            _CertificateThumb = "";
        }
        else    //VSDC, add certificate
        {
            var sdcCertificateThumbprint = _SettingsService.GetSettings().VsdcCertificateThumb;
            if (_currentSdcType == SdcType.VSDC && _HttpClient != null && _CertificateThumb == sdcCertificateThumbprint)
            {
                return _HttpClient;
            }
            HttpClientHandler handler = new HttpClientHandler();
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;

            try
            {
                var certificate = _CertificateRepo.GetCertificate(sdcCertificateThumbprint);
                handler.ClientCertificates.Add(certificate);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex.Message, ex);
            }

            _HttpClient = new HttpClient(handler);
            _CertificateThumb = sdcCertificateThumbprint;
        }
        _currentSdcType = sdcType;
        return _HttpClient;
    }


}
