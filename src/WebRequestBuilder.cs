using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Sends one request through HttpWebRequest. The Set methods give what goes onto it; the Build
/// methods send it in the background and call back, the GetResponse methods send it at once.
/// </summary>
public class WebRequestBuilder : IWebRequestBuilder
{
    private CookieContainer cookies;
    private ICredentials credentials;
    private bool allowAutoRedirect = true;
    /// <summary>
    /// 100000 ms is 100 seconds.
    /// </summary>
    private int timeout = 100000;
    private bool preAuthenticate;
    private X509CertificateCollection certificates;
    /// <summary>
    /// Null means the body's length.
    /// </summary>
    private int? contentLength;
    private bool keepAlive = true;
    private string contentType;
    private byte[] body;
    private Uri uri;
    /// <summary>
    /// The system's default proxy is used until SetProxy.
    /// </summary>
    private IWebProxy proxy = WebRequest.DefaultWebProxy;
    private Action<Stream> writer;
    private WebHeaderCollection headers = new WebHeaderCollection();

    public void SetCookies(CookieContainer cookies)
    {
        this.cookies = cookies;
    }

    public void SetCredentials(ICredentials credentials)
    {
        this.credentials = credentials;
    }

    public void SetAllowAutoRedirect(bool allowAutoRedirect)
    {
        this.allowAutoRedirect = allowAutoRedirect;
    }

    public void SetTimeout(int timeout)
    {
        this.timeout = timeout;
    }

    public void SetPreAuthenticate(bool preAuthenticate)
    {
        this.preAuthenticate = preAuthenticate;
    }

    public void SetClientCertificates(X509CertificateCollection certificates)
    {
        this.certificates = certificates;
    }

    public void SetContentLength(int? length)
    {
        this.contentLength = length;
    }

    public void SetKeepAlive(bool keepAlive)
    {
        this.keepAlive = keepAlive;
    }

    public void SetContentType(string contentType)
    {
        this.contentType = contentType;
    }

    public void SetBody(byte[] body)
    {
        this.body = body;
    }

    public void SetUri(Uri uri)
    {
        this.uri = uri;
    }

    public void SetProxy(IWebProxy proxy)
    {
        this.proxy = proxy;
    }

    /// <summary>
    /// The request's headers, the user agent among them.
    /// </summary>
    public void SetHeaders(WebHeaderCollection headers)
    {
        this.headers = headers;
    }

    /// <summary>
    /// Sets a writer that is handed the response stream in place of reading it into the content.
    /// </summary>
    public void BuildRequest(Action<Stream> writer)
    {
        this.writer = writer;
    }

    /// <summary>
    /// Sends GET.
    /// </summary>
    public HttpWebRequest BuildRequest(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequest(callback, "GET");
    }

    /// <summary>
    /// Sends POST with the body.
    /// </summary>
    public HttpWebRequest BuildRequestWithBody(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequestWithBody(callback, "POST");
    }

    /// <summary>
    /// Sends PUT with the body.
    /// </summary>
    public HttpWebRequest BuildRequestStream(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequestWithBody(callback, "PUT");
    }

    /// <summary>
    /// Sends DELETE.
    /// </summary>
    public HttpWebRequest BuildRequestAsync(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequest(callback, "DELETE");
    }

    /// <summary>
    /// Sends HEAD.
    /// </summary>
    public HttpWebRequest BuildRequestWithHeaders(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequest(callback, "HEAD");
    }

    /// <summary>
    /// Sends OPTIONS.
    /// </summary>
    public HttpWebRequest BuildRequestWithCookies(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequest(callback, "OPTIONS");
    }

    /// <summary>
    /// Sends PATCH with the body.
    /// </summary>
    public HttpWebRequest BuildRequestWithAuth(Action<ResponseWrapper> callback)
    {
        return this.BuildNamedRequestWithBody(callback, "PATCH");
    }

    public HttpWebRequest BuildNamedRequest(Action<ResponseWrapper> callback, string method)
    {
        return this.Send(method, false, callback);
    }

    public HttpWebRequest BuildNamedRequestWithBody(Action<ResponseWrapper> callback, string method)
    {
        return this.Send(method, true, callback);
    }

    /// <summary>
    /// Sends GET.
    /// </summary>
    public ResponseWrapper GetResponse()
    {
        // Blocks until the response is read.
        return this.Read(this.Create("GET"), false).Result;
    }

    /// <summary>
    /// Sends DELETE.
    /// </summary>
    public ResponseWrapper GetResponseAsync()
    {
        return this.Read(this.Create("DELETE"), false).Result;
    }

    /// <summary>
    /// Sends PUT with the body.
    /// </summary>
    public ResponseWrapper GetResponseStream()
    {
        return this.Read(this.Create("PUT"), true).Result;
    }

    /// <summary>
    /// Sends POST with the body.
    /// </summary>
    public ResponseWrapper GetResponseBody()
    {
        return this.Read(this.Create("POST"), true).Result;
    }

    private HttpWebRequest Send(string method, bool withBody, Action<ResponseWrapper> callback)
    {
        HttpWebRequest request = this.Create(method);
        // Read catches every exception, so Result doesn't throw here; the callback runs on a
        // continuation thread.
        this.Read(request, withBody).ContinueWith(task => callback(task.Result));
        return request;
    }

    private HttpWebRequest Create(string method)
    {
        // A new request on every call, so one builder can send more than once.
        HttpWebRequest request = WebRequest.CreateHttp(this.uri);
        request.Method = method;
        // Every request from this builder gets the same header collection instance.
        request.Headers = this.headers;
        request.CookieContainer = this.cookies;
        request.Credentials = this.credentials;
        request.AllowAutoRedirect = this.allowAutoRedirect;
        // In milliseconds.
        request.Timeout = this.timeout;
        request.PreAuthenticate = this.preAuthenticate;
        request.KeepAlive = this.keepAlive;
        request.Proxy = this.proxy;
        // Without certificates, the request keeps its own collection.
        if (this.certificates != null)
        {
            request.ClientCertificates = this.certificates;
        }
        return request;
    }

    /// <summary>
    /// Sends the request and reads what comes back. An error status is read like any other; a
    /// failure with no response gives the error message and the exception.
    /// </summary>
    private async Task<ResponseWrapper> Read(HttpWebRequest request, bool withBody)
    {
        ResponseWrapper response = new ResponseWrapper();
        try
        {
            if (withBody)
            {
                // A missing body is sent as zero bytes.
                byte[] body = this.body ?? new byte[0];
                request.ContentType = this.contentType;
                // An explicit content length must match the bytes written, or the send fails.
                request.ContentLength = this.contentLength ?? body.Length;
                // The request stream is closed before the response is asked for, which completes
                // the body.
                using (Stream stream = await request.GetRequestStreamAsync())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (HttpWebResponse http = (HttpWebResponse)await request.GetResponseAsync())
            {
                this.Fill(response, http);
            }
        }
        catch (WebException e) when (e.Response != null)
        {
            using (HttpWebResponse http = (HttpWebResponse)e.Response)
            {
                this.Fill(response, http);
            }
        }
        catch (Exception e)
        {
            response.Assign(e.Message);
            response.Assign(e);
        }
        return response;
    }

    private void Fill(ResponseWrapper response, HttpWebResponse http)
    {
        response.Assign(http.StatusCode);
        response.StatusDescription(http.StatusDescription);
        response.ContentType(http.ContentType);
        response.ContentEncoding(http.ContentEncoding);
        response.Assign(http.ResponseUri);
        HeaderCollection headers = new HeaderCollection();
        // A header with several values comes as the one string WebHeaderCollection gives for that
        // name.
        foreach (string name in http.Headers.AllKeys)
        {
            headers[name] = http.Headers[name];
        }
        response.Assign(headers);
        using (Stream stream = http.GetResponseStream())
        {
            // The writer takes the stream, so RawBytes and Content stay null.
            if (this.writer != null)
            {
                this.writer(stream);
                // HttpWebResponse gives -1 when the server sent no length.
                response.Assign(http.ContentLength);
                return;
            }
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] bytes = memory.ToArray();
            response.Assign(bytes);
            response.Assign((long)bytes.Length);
            // An unknown charset name throws here, after status and headers are filled; Read then
            // adds the error message and exception.
            string charset = http.CharacterSet;
            response.Content((string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset)).GetString(bytes));
        }
    }
}
