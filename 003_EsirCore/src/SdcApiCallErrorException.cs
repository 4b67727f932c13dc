using System;
using System.Net;
using Esir.Api.Sdc;

namespace Esir.Core;

public class SdcApiCallErrorException : SdcApiCallException
{
    private static readonly string DefaultMessage = "Sdc server returned error";

    public HttpStatusCode? HttpStatusCode { get; set; }

    public SdcApiCallErrorException() : base(DefaultMessage)
    {
    }

    /// <summary>
    /// The message comes from the server's error. Each ModelState entry (if any) goes into Data
    /// keyed by property, with its errors joined by ";". A repeated property makes Data.Add throw.
    /// </summary>
    public SdcApiCallErrorException(ErrorResponse error, HttpStatusCode? statusCode = null) : base(error.Message)
    {
        this.HttpStatusCode = statusCode;
        foreach (var item in error.ModelState ?? [])
        {
            this.Data.Add(item.Property, string.Join(";", item.Errors));
        }
    }
    public SdcApiCallErrorException(Exception innerException) : base(DefaultMessage, innerException)
    {
    }
}
