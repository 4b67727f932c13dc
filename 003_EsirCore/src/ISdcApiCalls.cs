/*
 * Wraps the calls made to the SDC service at SdcServiceUrl: PIN verification, invoice signing,
 * attention, status, environment parameters, lookup of the last signed invoice and licence
 * verification.
 */
using Esir.Api.Sdc;
using System.Threading.Tasks;

namespace Esir.Core;

public interface ISdcApiCalls
{
    string SdcServiceUrl { get; }

    Task<string> VerifyPin(string pin);

    Task<SignInvoiceResponse> SignInvoice(SignInvoiceRequest request);

    Task<string> Attention();

    Task<GetStatusResponse> GetStatus();

    Task<GetEnvironmentParametersResponse> GetEnvironmentParameters();

    Task<SignInvoiceResponse> GetLastSignedInvoice(string requestId);

    Task<bool> VerifyLicence(string request);
}
