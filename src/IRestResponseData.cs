/*
 * Response data that is written through type-overloaded Assign methods and read through text
 * getters.
 */
using System;
using System.Net;

public interface IRestResponseData
{
    /// <summary>
    /// The overload is chosen from the argument's static type, so a string argument always binds to
    /// this one.
    /// </summary>
    void Assign(string message);

    void Assign(long length);

    void Assign(HttpStatusCode statusCode);

    void Assign(byte[] rawBytes);

    void Assign(Uri uri);

    void Assign(HeaderCollection headers);

    void Assign(Exception exception);

    string Content();

    void Content(string content);

    string ContentEncoding();

    void ContentEncoding(string contentEncoding);

    string ContentType();

    void ContentType(string contentType);

    string StatusDescription();

    void StatusDescription(string description);

    string ErrorMessage();
}
