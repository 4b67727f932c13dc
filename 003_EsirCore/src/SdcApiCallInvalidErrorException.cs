using System.Net;

namespace Esir.Core;

/// <summary>
/// The signing device answered with an error whose body could not be read.
/// </summary>
public class SdcApiCallInvalidErrorException : SdcApiCallException
{
    public HttpStatusCode? HttpStatusCode { get; set; }

    public SdcApiCallInvalidErrorException(string message, HttpStatusCode statusCode) : base(message)
    {
        HttpStatusCode = statusCode;
    }
}
