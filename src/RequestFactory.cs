/// <summary>
/// Makes a new WebRequestBuilder for each request.
/// </summary>
public class RequestFactory : IRequestFactory
{
    public IWebRequestBuilder CreateRequest()
    {
        return new WebRequestBuilder();
    }
}
