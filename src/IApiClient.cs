/*
 * Declares a client that holds connection settings (cookies, user agent, timeout, redirects,
 * authenticator, client certificates, proxy, base URL) and runs IRequestSpec requests. Execution
 * comes in three shapes: callback methods that return a RequestHandle, blocking methods that
 * return a response directly, and Task-returning methods. Each shape has untyped variants that
 * yield IResponseBase and typed ones that yield ITypedResponse<T>.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

public interface IApiClient
{
    void SetCookies(CookieContainer cookies);

    void SetUserAgent(string userAgent);

    void SetTimeout(int timeout);

    void SetFollowRedirects(bool followRedirects);

    void SetAuthenticator(IAuthenticator authenticator);

    /// <summary>
    /// The base URL is split into two overloads: with no argument it is read, and with a string
    /// argument it is set.
    /// </summary>
    string BaseUrl();

    void BaseUrl(string baseUrl);

    RequestHandle ExecuteCallback(IRequestSpec request, Action<IResponseBase, RequestHandle> callback);

    RequestHandle ExecuteCallback<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback);

    void SetClientCertificates(X509CertificateCollection certificates);

    /// <summary>
    /// Only this method and the two ExecuteGeneric methods require T to have a public parameterless
    /// constructor.
    /// </summary>
    ITypedResponse<T> ExecuteRawAsyncBasic<T>(IRequestSpec request) where T : new();

    void SetProxy(IWebProxy proxy);

    /// <summary>
    /// The WithName and WithKey variants take an extra method string alongside the request.
    /// </summary>
    RequestHandle ExecuteCallbackWithName(IRequestSpec request, Action<IResponseBase, RequestHandle> callback, string method);

    RequestHandle ExecuteCallbackWithKey(IRequestSpec request, Action<IResponseBase, RequestHandle> callback, string method);

    RequestHandle ExecuteTypedWithName<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback, string method);

    RequestHandle ExecuteTypedWithKey<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback, string method);

    IResponseBase ExecuteWithName(IRequestSpec request, string method);

    IResponseBase ExecuteWithKey(IRequestSpec request, string method);

    ITypedResponse<T> ExecuteGeneric<T>(IRequestSpec request, string method) where T : new();

    ITypedResponse<T> ExecuteGenericWithKey<T>(IRequestSpec request, string method) where T : new();

    /// <summary>
    /// Each typed Task variant exists both with and without a CancellationToken.
    /// </summary>
    Task<ITypedResponse<T>> ExecuteTaskAsyncWithToken<T>(IRequestSpec request, CancellationToken token);

    Task<ITypedResponse<T>> ExecuteTaskAsync<T>(IRequestSpec request);

    Task<ITypedResponse<T>> ExecuteAsync<T>(IRequestSpec request);

    Task<ITypedResponse<T>> ExecuteAsyncWithToken<T>(IRequestSpec request, CancellationToken token);

    Task<ITypedResponse<T>> ExecuteAsyncBasic<T>(IRequestSpec request);

    Task<ITypedResponse<T>> ExecuteAsyncBasicWithToken<T>(IRequestSpec request, CancellationToken token);

    /// <summary>
    /// ExecuteRawAsync and ExecuteRawAsyncWithToken have the same parameter list under different
    /// names.
    /// </summary>
    Task<IResponseBase> ExecuteRawAsync(IRequestSpec request, CancellationToken token);

    Task<IResponseBase> ExecuteRawAsyncBasic(IRequestSpec request);

    Task<IResponseBase> ExecuteRawAsyncWithToken(IRequestSpec request, CancellationToken token);

    Task<IResponseBase> ExecuteRawTask(IRequestSpec request);

    Task<IResponseBase> ExecuteRawTaskWithToken(IRequestSpec request, CancellationToken token);
}
