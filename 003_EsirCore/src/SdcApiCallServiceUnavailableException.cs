/*
 * Represents an unavailable SDC server, raised with a fixed default message.
 */
namespace Esir.Core;

public class SdcApiCallServiceUnavailableException : SdcApiCallException
{
    private static readonly string DefaultMessage = "Server unavailable";

    public SdcApiCallServiceUnavailableException() : base(DefaultMessage)
    {
    }
}
