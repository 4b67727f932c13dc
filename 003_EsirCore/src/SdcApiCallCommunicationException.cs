/*
 * Represents a connection failure while posting to the SDC, always with the same fixed message,
 * optionally wrapping the underlying exception.
 */
using System;

namespace Esir.Core;

public class SdcApiCallCommunicationException : SdcApiCallException
{
    private static readonly string DefaultMessage = "Post request connection error";
    public SdcApiCallCommunicationException() : base(DefaultMessage)
    {
    }

    public SdcApiCallCommunicationException(Exception innerException) : base(DefaultMessage, innerException)
    {
    }
}
