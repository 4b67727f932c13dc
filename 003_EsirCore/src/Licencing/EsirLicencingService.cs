/*
 * Checks a licence number against a remote licencing server and keeps the result both in memory
 * and in persistence. A request is built from the product code, licence, device id and software
 * version, encrypted with EsirLicencePublicKey, and sent over TLS 1.2 with a custom certificate
 * check. The signed Base64 reply is then verified with the same key before it is accepted. A
 * rejected licence clears both copies; a communication failure leaves memory as it was and clears
 * the stored record only if its signature no longer verifies.
 */
using Esir.Api.Sdc;
using Esir.Core.Exceptions;
using Esir.Core.Info;
using Esir.Core.Invoice;
using Microsoft.Extensions.Logging;
using Sdc.CertUtils;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Esir.Core.Licencing;

public class EsirLicencingService : IEsirLicencingService
{
    private readonly IHttpClientFactory _HttpClientFactory;
    private readonly ILogger _Logger;
    private readonly IEsirDeviceIdService _DeviceIdService;
    private readonly IEsirPersistenceService _PersistenceService;
    private readonly IEsirInfoService _InfoService;
    private EsirLicenceInfo _Info = new();
    /// <summary>
    /// Allows one holder at a time, so GetInfo cannot read _Info while VerifyLicenceAsync is
    /// replacing and storing it.
    /// </summary>
    private SemaphoreSlim _Semaphore = new(1, 1);
    /// <summary>
    /// Uses the ESIR_LICENCING_URL environment variable when it is set and a built-in default
    /// otherwise; the value is read once, at type initialisation.
    /// </summary>
    private static readonly string LICENCING_URL = Environment.GetEnvironmentVariable("ESIR_LICENCING_URL") ?? "https://licence.teltemex.com";
    private static readonly int PRODUCT_CODE = 2;

    public EsirLicencingService(IHttpClientFactory httpClientFactory, 
        IEsirDeviceIdService deviceIdService, 
        IEsirInfoService infoService,
        IEsirPersistenceService persistenceService,
        ILoggerFactory loggerFactory)
    {
        _HttpClientFactory = httpClientFactory;
        _Logger = loggerFactory.CreateLogger("LICENCING");
        _DeviceIdService = deviceIdService;
        _PersistenceService = persistenceService;
        _InfoService = infoService;
    }

    public async Task InitializeAsync()
    {
        // A null from persistence is replaced below by an empty info, so _Info is never null.
        _Info = await _PersistenceService.GetLicence();

        if(_Info == null)
        {
            _Info = new();
        }
    }

    public async Task VerifyLicenceAsync(string licenceNumber)
    {
        await _Semaphore.WaitAsync();

        try
        {
            // _Info is replaced before the new info is stored; if GetLicenceInfo throws, _Info
            // keeps its previous value.
            _Info = await GetLicenceInfo(licenceNumber);

            await _PersistenceService.UpdateLicence(_Info);
        }
        catch(EsirLicencingServerCommunicationException ex)
        {
            // The server was unreachable or its reply was unusable: the stored licence is kept
            // only if its signature still verifies, otherwise it is cleared, and the exception is
            // then rethrown.
            var exiistingLicenceInfo = await _PersistenceService.GetLicence();

            if(exiistingLicenceInfo != null && !LicenceIntegrityVerified(exiistingLicenceInfo))
            {
                await _PersistenceService.UpdateLicence(null);
            }

            throw;
        }
        catch(EsirInvalidLicenceException ex)
        {
            // The server refused the licence, so both memory and storage are reset before the
            // exception is rethrown.
            _Info = new();

            await _PersistenceService.UpdateLicence(null);

            throw;
        }
        finally
        {
            _Semaphore.Release();
        }
    }

    public EsirLicenceInfo GetInfo()
    {
        // Blocks synchronously until no verification is in progress.
        _Semaphore.Wait();

        try
        {
            return _Info;
        }
        finally
        {
            _Semaphore.Release();
        }
    }

    private async Task<EsirLicenceInfo> GetLicenceInfo(string licenceNumber)
    {
        try
        {
            // Allows only TLS 1.2 and replaces default certificate validation with a
            // CertificateVerifier check against a fixed expected subject; when the callback
            // returns false, the request fails.
            using var httpClientHandler = new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12,
                ServerCertificateCustomValidationCallback = (msg, cert, chain, errs) =>
                {
                    _Logger.LogDebug("[GetLicenceInfo] VerifyCallback");

                    if (!CertificateVerifier.Verify(cert, _Logger, "LicenceService", true,
                        "CN=licence.teltemex.com", out var sha1passed, out var sha256passed,
                        out var errMsg))
                    {
                        _Logger.LogDebug("[GetLicenceInfo] VerifyCallback not ok");
                        _Logger.LogError(errMsg);

                        return false;
                    }

                    _Logger.LogDebug("[GetLicenceInfo] VerifyCallback ok");

                    return true;
                },
            };

            using var httpClient = new HttpClient(httpClientHandler);
            httpClient.Timeout = new TimeSpan(0, 0, 30);

            var esirInfo = _InfoService.GetInfo();
            var softwareVersion = $"{esirInfo.SoftwareVersion}.{esirInfo.SoftwareVersionRevision}";
            // For example, licence " ab12 " with product code 2 gives "2|AB12|<device
            // id>|<version>.<revision>"; trimming and upper-casing make differently typed input
            // produce the same request.
            var encData = $"{PRODUCT_CODE}|{licenceNumber.Trim().ToUpperInvariant()}|{_DeviceIdService.GetDeviceId()}|{softwareVersion}";

            // After encryption and Base64 encoding, the text is URL-escaped because Base64 can
            // contain '+', '/' and '=', which are unsafe in a query string.
            encData = Uri.EscapeDataString(Convert.ToBase64String(EsirLicencePublicKey.Encrypt(Encoding.UTF8.GetBytes(encData))));

            _Logger.LogDebug("[GetLicenceInfo] Sending request...");

            var response = await httpClient.GetAsync(LICENCING_URL + "/api/v1/licences/check?data=" + encData);

            _Logger.LogDebug("[GetLicenceInfo] Response received");

            // HTTP 400 means the licence was refused and becomes EsirInvalidLicenceException; any
            // other non-success code is treated as a communication problem.
            if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new EsirInvalidLicenceException(
                    "Licencing server returned negative response. Invalid licence. Licence number: " + licenceNumber);
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new EsirLicencingServerCommunicationException($"Invalid status code received: {response.StatusCode}");
            }

            return await ParseLicenceInfo(response);
        }
        catch (EsirInvalidLicenceException ex)
        {
            throw;
        }
        catch(EsirLicencingServerCommunicationException ex)
        {
            throw;
        }
        catch(HttpRequestException ex)
        {
            // Network-level failures, including a failed certificate check, become communication
            // errors, so VerifyLicenceAsync keeps a stored licence that still verifies.
            throw new EsirLicencingServerCommunicationException("Verify licence failed. Licencing server communication error.", ex);
        }
    }

    /// <summary>
    /// Expects the body to be Base64 of UTF-8 text with '|'-separated parts: key, serial number,
    /// device id, valid-until, active-until, and a Base64 signature over the first five parts
    /// joined by '|'. Any parts after the sixth are ignored.
    /// </summary>
    private static async Task<EsirLicenceInfo> ParseLicenceInfo(HttpResponseMessage response)
    {
        try
        {
            var encoding = Encoding.UTF8;

            var strData = encoding.GetString(Convert.FromBase64String(await response.Content.ReadAsStringAsync()));
            var licenceInfoParts = strData.Split("|");
            var signature = Convert.FromBase64String(licenceInfoParts[5]);

#pragma warning disable CS8629 // Nullable value type may be null.

            var dataToVerify = $"{licenceInfoParts[0]}|{licenceInfoParts[1]}|{licenceInfoParts[2]}|{licenceInfoParts[3]}|{licenceInfoParts[4]}";

            if(!EsirLicencePublicKey.Verify(Encoding.UTF8.GetBytes(dataToVerify), signature))
            {
                throw new EsirLicencingServerCommunicationException("Invalid data received. Signature check is negative.");
            }

            var result = new EsirLicenceInfo
            {
                LicenceKey = licenceInfoParts[0],
                LicenceSerialNumber = licenceInfoParts[1],
                LicenceDeviceId = licenceInfoParts[2],
                LicenceValidUntil = DateTime.ParseExact(licenceInfoParts[3], "d", CultureInfo.InvariantCulture),
                LicenceActiveUntil = DateTime.ParseExact(licenceInfoParts[4], "d", CultureInfo.InvariantCulture),
                ServerSignature = licenceInfoParts[5],
            };

#pragma warning restore CS8629 // Nullable value type may be null.

            return result;
        }
        catch (EsirLicencingServerCommunicationException ex)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Bad Base64, fewer than six parts or dates that do not parse all end up here and
            // become communication errors, not invalid-licence errors.
            throw new EsirLicencingServerCommunicationException("Error parsing licencing server response.", ex);
        }
    }

    /// <summary>
    /// Rebuilds the five signed fields from the stored info, formatting the dates back with the
    /// invariant "d" pattern that ParseLicenceInfo parsed them with, and checks them against
    /// ServerSignature. Any edited field makes the check fail, and a null date joins as an empty
    /// field.
    /// </summary>
    private bool LicenceIntegrityVerified(EsirLicenceInfo licenceInfo)
    {
        var dataStr = new string[]
        {
            licenceInfo.LicenceKey,
            licenceInfo.LicenceSerialNumber,
            licenceInfo.LicenceDeviceId,
            licenceInfo.LicenceValidUntil?.ToString("d", CultureInfo.InvariantCulture),
            licenceInfo.LicenceActiveUntil?.ToString("d", CultureInfo.InvariantCulture),
        };

        return EsirLicencePublicKey.Verify(Encoding.UTF8.GetBytes(string.Join('|', dataStr)), Convert.FromBase64String(licenceInfo.ServerSignature));
    }
}
