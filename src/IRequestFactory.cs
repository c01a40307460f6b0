/// <summary>
/// Factory whose single method returns an IWebRequestBuilder to configure.
/// </summary>
public interface IRequestFactory
{
    IWebRequestBuilder CreateRequest();
}
