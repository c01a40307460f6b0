/// <summary>
/// Single hook that receives both the client and the request to authenticate.
/// </summary>
public interface IAuthenticator
{
    void Authenticate(IApiClient client, IRequestSpec request);
}
