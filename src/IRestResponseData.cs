using System;
using System.Net;

public interface IRestResponseData
{
    /// <summary>
    /// These overloads differ only by argument type, so Assign(null) does not compile because it is
    /// ambiguous.
    /// </summary>
    void Assign(string s);

    void Assign(long l);

    void Assign(HttpStatusCode h);

    void Assign(byte[] by);

    void Assign(System.Uri u);

    void Assign(HeaderCollection d);

    void Assign(System.Exception e);

    string Content();

    void Content(string s);

    string ContentEncoding();

    void ContentEncoding(string s);

    string ContentType();

    void ContentType(string s);

    string StatusDescription();

    void StatusDescription(string s);

    string ErrorMessage();
}
