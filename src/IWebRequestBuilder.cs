/*
 * Collects request settings through setters: cookies, credentials, redirects, timeout,
 * certificates, keep-alive, content length and type, body, URI and proxy. The Build methods take a
 * callback and return an HttpWebRequest, and the GetResponse methods return a ResponseWrapper.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

public interface IWebRequestBuilder
{
    void SetCookies(CookieContainer cookies);

    void SetCredentials(ICredentials credentials);

    void SetAllowAutoRedirect(bool allowAutoRedirect);

    void SetTimeout(int timeout);

    void SetPreAuthenticate(bool preAuthenticate);

    void SetClientCertificates(X509CertificateCollection certificates);

    /// <summary>
    /// Content length is nullable, so null can be passed as well as a number.
    /// </summary>
    void SetContentLength(int? length);

    void SetKeepAlive(bool keepAlive);

    void SetContentType(string contentType);

    void SetBody(byte[] body);

    void SetUri(Uri uri);

    void SetProxy(IWebProxy proxy);

    /// <summary>
    /// BuildRequest is overloaded: this one takes a Stream writer and returns nothing, while the
    /// later one takes a ResponseWrapper callback and returns the HttpWebRequest.
    /// </summary>
    void BuildRequest(Action<Stream> writer);

    HttpWebRequest BuildRequestStream(Action<ResponseWrapper> callback);

    HttpWebRequest BuildRequestWithHeaders(Action<ResponseWrapper> callback);

    HttpWebRequest BuildRequestWithCookies(Action<ResponseWrapper> callback);

    HttpWebRequest BuildRequestWithAuth(Action<ResponseWrapper> callback);

    HttpWebRequest BuildNamedRequest(Action<ResponseWrapper> callback, string method);

    HttpWebRequest BuildNamedRequestWithBody(Action<ResponseWrapper> callback, string method);

    ResponseWrapper GetResponse();

    ResponseWrapper GetResponseAsync();

    ResponseWrapper GetResponseStream();

    ResponseWrapper GetResponseBody();

    HttpWebRequest BuildRequest(Action<ResponseWrapper> callback);

    HttpWebRequest BuildRequestWithBody(Action<ResponseWrapper> callback);

    HttpWebRequest BuildRequestAsync(Action<ResponseWrapper> callback);
}
