using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

public interface IWebRequestBuilder
{
    void SetCookies(System.Net.CookieContainer c);

    void SetCredentials(System.Net.ICredentials i);

    void SetAllowAutoRedirect(bool b);

    void SetTimeout(int i);

    void SetPreAuthenticate(bool b);

    void SetClientCertificates(X509CertificateCollection x);

    /// <summary>
    /// A nullable parameter, so null is an accepted value.
    /// </summary>
    void SetContentLength(int? i);

    void SetKeepAlive(bool b);

    void SetContentType(string s);

    void SetBody(byte[] by);

    void SetUri(System.Uri u);

    void SetProxy(IWebProxy i);

    /// <summary>
    /// This overload and BuildRequest(Action&lt;ResponseWrapper&gt;) differ only in delegate type.
    /// A lambda with an untyped parameter may not resolve between them.
    /// </summary>
    void BuildRequest(System.Action<Stream> aa);

    /// <summary>
    /// These Build methods take a callback for the ResponseWrapper, and most also return the
    /// HttpWebRequest they build.
    /// </summary>
    System.Net.HttpWebRequest BuildRequestStream(System.Action<ResponseWrapper> callback);

    System.Net.HttpWebRequest BuildRequestWithHeaders(System.Action<ResponseWrapper> callback);

    System.Net.HttpWebRequest BuildRequestWithCookies(System.Action<ResponseWrapper> callback);

    System.Net.HttpWebRequest BuildRequestWithAuth(System.Action<ResponseWrapper> callback);

    /// <summary>
    /// The named variants take an extra string beside the callback.
    /// </summary>
    System.Net.HttpWebRequest BuildNamedRequest(System.Action<ResponseWrapper> d, string s);

    System.Net.HttpWebRequest BuildNamedRequestWithBody(System.Action<ResponseWrapper> d, string s);

    /// <summary>
    /// Each of these returns a ResponseWrapper directly.
    /// </summary>
    ResponseWrapper GetResponse();

    ResponseWrapper GetResponseAsync();

    ResponseWrapper GetResponseStream();

    ResponseWrapper GetResponseBody();

    System.Net.HttpWebRequest BuildRequest(System.Action<ResponseWrapper> d);

    System.Net.HttpWebRequest BuildRequestWithBody(System.Action<ResponseWrapper> d);

    System.Net.HttpWebRequest BuildRequestAsync(System.Action<ResponseWrapper> d);
}
