using System.Net;

/// <summary>
/// The handle of one request under way. It keeps the HttpWebRequest that the builder sends, so
/// the request can be aborted.
/// </summary>
public class RequestHandle
{
    private HttpWebRequest request;

    public void Request(HttpWebRequest request)
    {
        this.request = request;
    }

    public void Abort()
    {
        this.request.Abort();
    }
}
