/*
 * Mutable response record with setters for request, content, length, status, raw bytes, URI,
 * headers and exception, plus get/set overload pairs for its text fields.
 */
using System;
using System.Net;

public interface IResponseBase
{
    void SetRequest(IRequestSpec request);

    void SetContent(string content);

    void SetContentLength(long length);

    /// <summary>
    /// Each text field uses a parameterless getter and a same-named one-argument setter.
    /// </summary>
    string Content();

    void Content(string content);

    string ContentType();

    void ContentType(string contentType);

    void SetStatusCode(HttpStatusCode statusCode);

    string ContentEncoding();

    void ContentEncoding(string contentEncoding);

    void SetRawBytes(byte[] rawBytes);

    void SetResponseUri(Uri uri);

    string ErrorMessage();

    void ErrorMessage(string message);

    void SetHeaders(HeaderCollection headers);

    string StatusDescription();

    void StatusDescription(string description);

    void SetException(Exception exception);
}
