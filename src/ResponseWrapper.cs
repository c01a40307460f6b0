using System;
using System.Net;
using System.Reflection;

/// <summary>
/// What came back for one request: the builder fills it through IRestResponseData, and the client
/// hands it on as an IResponseBase.
/// </summary>
public class ResponseWrapper : IRestResponseData, IResponseBase
{
    /// <summary>
    /// Set by the client before any callback sees the response.
    /// </summary>
    private IRequestSpec request;
    private string content;
    private long contentLength;
    private string contentType;
    private string contentEncoding;
    /// <summary>
    /// Stays at zero when the request failed without a response.
    /// </summary>
    private HttpStatusCode statusCode;
    private string statusDescription;
    private byte[] rawBytes;
    private Uri responseUri;
    /// <summary>
    /// Never null before a response is filled in.
    /// </summary>
    private HeaderCollection headers = new HeaderCollection();
    private string errorMessage;
    private Exception exception;

    public ResponseWrapper()
    {
    }

    /// <summary>
    /// A copy of another response, for the typed response that derives from this one.
    /// </summary>
    protected ResponseWrapper(ResponseWrapper source)
    {
        // Copies every private instance field declared here, so a field added later is copied too;
        // arrays and the header collection are shared, not duplicated.
        foreach (FieldInfo field in typeof(ResponseWrapper).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
        {
            field.SetValue(this, field.GetValue(source));
        }
    }

    /// <summary>
    /// Assign overloads are chosen by argument type: a string is the error message, not the
    /// content.
    /// </summary>
    public void Assign(string message)
    {
        this.errorMessage = message;
    }

    /// <summary>
    /// With a response writer this is the server's declared length, which is -1 when none was
    /// given.
    /// </summary>
    public void Assign(long length)
    {
        this.contentLength = length;
    }

    public void Assign(HttpStatusCode statusCode)
    {
        this.statusCode = statusCode;
    }

    public void Assign(byte[] rawBytes)
    {
        this.rawBytes = rawBytes;
    }

    public void Assign(Uri uri)
    {
        this.responseUri = uri;
    }

    public void Assign(HeaderCollection headers)
    {
        this.headers = headers;
    }

    public void Assign(Exception exception)
    {
        this.exception = exception;
    }

    public void SetRequest(IRequestSpec request)
    {
        this.request = request;
    }

    public IRequestSpec Request()
    {
        return this.request;
    }

    public void SetContent(string content)
    {
        this.content = content;
    }

    public string Content()
    {
        return this.content;
    }

    public void Content(string content)
    {
        this.content = content;
    }

    public void SetContentLength(long length)
    {
        this.contentLength = length;
    }

    public long ContentLength()
    {
        return this.contentLength;
    }

    public string ContentType()
    {
        return this.contentType;
    }

    public void ContentType(string contentType)
    {
        this.contentType = contentType;
    }

    public string ContentEncoding()
    {
        return this.contentEncoding;
    }

    public void ContentEncoding(string contentEncoding)
    {
        this.contentEncoding = contentEncoding;
    }

    public void SetStatusCode(HttpStatusCode statusCode)
    {
        this.statusCode = statusCode;
    }

    public HttpStatusCode StatusCode()
    {
        return this.statusCode;
    }

    public string StatusDescription()
    {
        return this.statusDescription;
    }

    public void StatusDescription(string description)
    {
        this.statusDescription = description;
    }

    public void SetRawBytes(byte[] rawBytes)
    {
        this.rawBytes = rawBytes;
    }

    public byte[] RawBytes()
    {
        return this.rawBytes;
    }

    public void SetResponseUri(Uri uri)
    {
        this.responseUri = uri;
    }

    public Uri ResponseUri()
    {
        return this.responseUri;
    }

    public void SetHeaders(HeaderCollection headers)
    {
        this.headers = headers;
    }

    public HeaderCollection Headers()
    {
        return this.headers;
    }

    public string ErrorMessage()
    {
        return this.errorMessage;
    }

    public void ErrorMessage(string message)
    {
        this.errorMessage = message;
    }

    public void SetException(Exception exception)
    {
        this.exception = exception;
    }

    public Exception Exception()
    {
        return this.exception;
    }
}
