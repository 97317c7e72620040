/*
 * Error raised for failed or empty service replies; StatusCode is set only by the status-and-body
 * constructor, so it stays null for empty replies or wrapped errors.
 */
using System;

namespace OmniOCR.Client;

public class OmniOcrException : Exception
{
    public int? StatusCode { get; }
    public string ResponseBody { get; }

    public OmniOcrException(string message) : base(message) { }

    public OmniOcrException(string message, int statusCode, string responseBody) : base(message)
    {
        StatusCode = statusCode;
        ResponseBody = responseBody;
    }

    public OmniOcrException(string message, Exception inner) : base(message, inner) { }
}
