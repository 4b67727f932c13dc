/*
 * Creates an HttpClient chosen by the given SdcType.
 */
using Esir.Api;
using System.Net.Http;

namespace Esir.Core;

public interface ISdcHttpClientFactory
{
    HttpClient CreateClient(SdcType sdcType);
}
