namespace Esir.Core;

/// <summary>
/// Base of the failures of a call to the signing device.
/// </summary>
public class SdcApiCallException : Exception
{
    public SdcApiCallException(string message) : base(message)
    {
    }

    public SdcApiCallException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
