/*
 * Turns a RequestSpec into an HTTP request and delivers the response along one path: every public
 * Execute method ends in Send, either directly with a callback or through SendAsync, which wraps
 * Send's callback in a task, and the blocking ones wait on that task's Result. Typed variants pass
 * the response to Typed, which deserializes JSON or XML content into data. On each call Send reads
 * the client-wide settings held in the fields and builds the URL, headers, cookies and body on a
 * fresh WebRequestBuilder. It then starts the request and returns a RequestHandle that can abort
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;

/// <summary>
/// Sends RequestSpec requests through the builders of a RequestFactory, with the settings made
/// here. Every response comes back, errors included; nothing is thrown for them.
/// </summary>
public class ApiClient : IApiClient
{
    /// <summary>
    /// Send casts each builder it makes to WebRequestBuilder, so the factory must produce that
    /// type.
    /// </summary>
    private IRequestFactory factory = new RequestFactory();
    private string baseUrl;
    private string userAgent;
    /// <summary>
    /// Zero or less sets no timeout; a request's own positive timeout takes precedence.
    /// </summary>
    private int timeout;
    private bool followRedirects = true;
    /// <summary>
    /// When set, cookies from every request's parameters are added into this one container, so they
    /// accumulate across requests; when null, each Send uses a new container.
    /// </summary>
    private CookieContainer cookies;
    private X509CertificateCollection certificates;
    private IWebProxy proxy;
    /// <summary>
    /// Called at the start of every Send with this client and the request, before any parameter is
    /// read, so parameters it adds are sent.
    /// </summary>
    private IAuthenticator authenticator;

    public void SetCookies(CookieContainer cookies)
    {
        this.cookies = cookies;
    }

    public void SetUserAgent(string userAgent)
    {
        this.userAgent = userAgent;
    }

    public void SetTimeout(int timeout)
    {
        this.timeout = timeout;
    }

    public void SetFollowRedirects(bool followRedirects)
    {
        this.followRedirects = followRedirects;
    }

    public void SetAuthenticator(IAuthenticator authenticator)
    {
        this.authenticator = authenticator;
    }

    public string BaseUrl()
    {
        return this.baseUrl;
    }

    public void BaseUrl(string baseUrl)
    {
        this.baseUrl = baseUrl;
    }

    public void SetClientCertificates(X509CertificateCollection certificates)
    {
        this.certificates = certificates;
    }

    public void SetProxy(IWebProxy proxy)
    {
        this.proxy = proxy;
    }

    /// <summary>
    /// The three callback forms differ only in the verb and the body flag: this one uses the
    /// request's own verb, WithName the named verb without a body, WithKey the named verb with a
    /// body.
    /// </summary>
    public RequestHandle ExecuteCallback(IRequestSpec request, Action<IResponseBase, RequestHandle> callback)
    {
        return this.Send(request, null, false, callback);
    }

    public RequestHandle ExecuteCallbackWithName(IRequestSpec request, Action<IResponseBase, RequestHandle> callback, string method)
    {
        return this.Send(request, method, false, callback);
    }

    public RequestHandle ExecuteCallbackWithKey(IRequestSpec request, Action<IResponseBase, RequestHandle> callback, string method)
    {
        return this.Send(request, method, true, callback);
    }

    public IResponseBase ExecuteWithName(IRequestSpec request, string method)
    {
        // Blocks the calling thread until the callback completes the task; the task never cancels
        // here because the token is None.
        return this.SendAsync(request, method, false, CancellationToken.None).Result;
    }

    public IResponseBase ExecuteWithKey(IRequestSpec request, string method)
    {
        return this.SendAsync(request, method, true, CancellationToken.None).Result;
    }

    public Task<IResponseBase> ExecuteRawAsync(IRequestSpec request, CancellationToken token)
    {
        // The raw task variants all send with the request's own verb and differ only in whether a
        // cancellation token is passed on.
        return this.SendAsync(request, null, false, token);
    }

    public Task<IResponseBase> ExecuteRawAsyncBasic(IRequestSpec request)
    {
        return this.SendAsync(request, null, false, CancellationToken.None);
    }

    public Task<IResponseBase> ExecuteRawAsyncWithToken(IRequestSpec request, CancellationToken token)
    {
        return this.SendAsync(request, null, false, token);
    }

    public Task<IResponseBase> ExecuteRawTask(IRequestSpec request)
    {
        return this.SendAsync(request, null, false, CancellationToken.None);
    }

    public Task<IResponseBase> ExecuteRawTaskWithToken(IRequestSpec request, CancellationToken token)
    {
        return this.SendAsync(request, null, false, token);
    }

    public RequestHandle ExecuteCallback<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback)
    {
        // Wraps the callback so that Typed deserializes the response before the caller sees it.
        return this.Send(request, null, false, (response, handle) => callback(Typed<T>(response), handle));
    }

    public ITypedResponse<T> ExecuteRawAsyncBasic<T>(IRequestSpec request) where T : new()
    {
        return Typed<T>(this.SendAsync(request, null, false, CancellationToken.None).Result);
    }

    public RequestHandle ExecuteTypedWithName<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback, string method)
    {
        return this.Send(request, method, false, (response, handle) => callback(Typed<T>(response), handle));
    }

    public RequestHandle ExecuteTypedWithKey<T>(IRequestSpec request, Action<ITypedResponse<T>, RequestHandle> callback, string method)
    {
        return this.Send(request, method, true, (response, handle) => callback(Typed<T>(response), handle));
    }

    public ITypedResponse<T> ExecuteGeneric<T>(IRequestSpec request, string method) where T : new()
    {
        return Typed<T>(this.SendAsync(request, method, false, CancellationToken.None).Result);
    }

    public ITypedResponse<T> ExecuteGenericWithKey<T>(IRequestSpec request, string method) where T : new()
    {
        return Typed<T>(this.SendAsync(request, method, true, CancellationToken.None).Result);
    }

    public Task<ITypedResponse<T>> ExecuteTaskAsyncWithToken<T>(IRequestSpec request, CancellationToken token)
    {
        // All six typed task forms share TypedAsync, so each uses the request's own verb.
        return this.TypedAsync<T>(request, token);
    }

    public Task<ITypedResponse<T>> ExecuteTaskAsync<T>(IRequestSpec request)
    {
        return this.TypedAsync<T>(request, CancellationToken.None);
    }

    public Task<ITypedResponse<T>> ExecuteAsync<T>(IRequestSpec request)
    {
        return this.TypedAsync<T>(request, CancellationToken.None);
    }

    public Task<ITypedResponse<T>> ExecuteAsyncWithToken<T>(IRequestSpec request, CancellationToken token)
    {
        return this.TypedAsync<T>(request, token);
    }

    public Task<ITypedResponse<T>> ExecuteAsyncBasic<T>(IRequestSpec request)
    {
        return this.TypedAsync<T>(request, CancellationToken.None);
    }

    public Task<ITypedResponse<T>> ExecuteAsyncBasicWithToken<T>(IRequestSpec request, CancellationToken token)
    {
        return this.TypedAsync<T>(request, token);
    }

    private async Task<ITypedResponse<T>> TypedAsync<T>(IRequestSpec request, CancellationToken token)
    {
        return Typed<T>(await this.SendAsync(request, null, false, token));
    }

    /// <summary>
    /// The response with its data deserialized by its content type. Content that doesn't parse
    /// leaves the data at its default, and the error on the response.
    /// </summary>
    private static ITypedResponse<T> Typed<T>(IResponseBase response)
    {
        // The cast holds because Send only ever hands ResponseWrapper objects to its callbacks.
        TypedResponse<T> typed = new TypedResponse<T>((ResponseWrapper)response);
        // Keeps only the media type, lowercased: "Application/JSON; charset=utf-8" becomes
        // "application/json", and a null content type becomes an empty string.
        string type = (response.ContentType() ?? "").Split(';')[0].Trim().ToLowerInvariant();
        // Any other media type, such as text/plain, gets no deserializer, and the data is never
        // set.
        IDeserializer deserializer = type == "application/json" ? new JsonDeserializer() : type == "application/xml" || type == "text/xml" ? new XmlDeserializer() : null;
        try
        {
            if (deserializer != null)
            {
                typed.SetData(deserializer.Deserialize<T>(typed));
            }
        }
        catch (Exception e)
        {
            // Parse and conversion failures are recorded on the typed response instead of reaching
            // the caller.
            typed.ErrorMessage(e.Message);
            typed.SetException(e);
        }
        return typed;
    }

    /// <summary>
    /// Completes with the response, or is cancelled, aborting the request, when the token is.
    /// </summary>
    private Task<IResponseBase> SendAsync(IRequestSpec request, string method, bool withBody, CancellationToken token)
    {
        // Continuations run asynchronously, so code awaiting the task does not run inline on the
        // thread that completes it.
        TaskCompletionSource<IResponseBase> source = new TaskCompletionSource<IResponseBase>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult is used because cancellation may already have completed the task; a
        // response that arrives after that is dropped.
        RequestHandle handle = this.Send(request, method, withBody, (response, sent) => source.TrySetResult(response));
        // If the token is already cancelled, Register runs this at once.
        CancellationTokenRegistration registration = token.Register(() =>
        {
            // The task is cancelled before the abort, so whatever the aborted request reports
            // later cannot replace the cancellation.
            source.TrySetCanceled(token);
            handle.Abort();
        });
        // Disposing the registration once the task ends in any way detaches this request from a
        // token that may outlive it.
        source.Task.ContinueWith(task => registration.Dispose());
        return source.Task;
    }

    /// <summary>
    /// Sends the request with the verb given, with or without its body; with no verb given, with
    /// its own verb, and the body for POST, PUT and PATCH. Returns at once; the callback gets the
    /// response.
    /// </summary>
    private RequestHandle Send(IRequestSpec request, string method, bool withBody, Action<ResponseWrapper, RequestHandle> callback)
    {
        // Only RequestSpec is supported; any other IRequestSpec fails this cast.
        RequestSpec spec = (RequestSpec)request;
        if (method == null)
        {
            Method own = spec.GetMethod();
            method = own.ToString();
            // For example, a spec set to PUT sends "PUT" with its body, while the default GET
            // sends none.
            withBody = own == Method.POST || own == Method.PUT || own == Method.PATCH;
        }
        if (this.authenticator != null)
        {
            this.authenticator.Authenticate(this, request);
        }
        WebRequestBuilder builder = (WebRequestBuilder)this.factory.CreateRequest();
        string url = this.baseUrl ?? "";
        if (!string.IsNullOrEmpty(spec.Resource()))
        {
            url = url.TrimEnd('/') + "/" + spec.Resource().TrimStart('/');
        }
        foreach (IRequestParameter segment in Of(spec, ElementFlags.UrlSegment))
        {
            // Segments are filled in after the join, so a {name} placeholder in either the base
            // URL or the resource is replaced. The value is escaped, so "a b" becomes "a%20b", and
            // a placeholder with no matching segment stays as written.
            url = url.Replace("{" + segment.Name() + "}", Uri.EscapeDataString(segment.Value()));
        }
        List<IRequestParameter> body = Of(spec, ElementFlags.RequestBody);
        List<IRequestParameter> form = Of(spec, ElementFlags.FormOrQuery);
        List<IRequestParameter> query = Of(spec, ElementFlags.QueryString);
        // Form values go in the body only when it is sent and no body parameter takes it.
        if (!withBody || body.Count > 0)
        {
            // So for a GET, or for a POST that carries AddBody, AddParameterValue values end up in
            // the URL.
            query.AddRange(form);
        }
        if (query.Count > 0)
        {
            // A resource that already has a query is extended: "find?x=1" with q=pens gives
            // "find?x=1&q=pens".
            url += (url.Contains("?") ? "&" : "?") + Encode(query);
        }
        Uri uri = new Uri(url);
        builder.SetUri(uri);
        WebHeaderCollection headers = new WebHeaderCollection();
        if (this.userAgent != null)
        {
            // Set before the header parameters, so a User-Agent header parameter replaces it.
            headers["User-Agent"] = this.userAgent;
        }
        foreach (IRequestParameter header in Of(spec, ElementFlags.Header))
        {
            // The indexer overwrites, so when two header parameters share a name only the last is
            // sent.
            headers[header.Name()] = header.Value();
        }
        builder.SetHeaders(headers);
        CookieContainer cookies = this.cookies ?? new CookieContainer();
        foreach (IRequestParameter cookie in Of(spec, ElementFlags.Cookie))
        {
            cookies.Add(uri, new Cookie(cookie.Name(), cookie.Value()));
        }
        builder.SetCookies(cookies);
        // Only the first body parameter is used, with its data type as the content type; without
        // one, files or the multipart flag give a multipart body, and otherwise the form values
        // are URL-encoded.
        if (body.Count > 0)
        {
            builder.SetContentType(body[0].DataType());
            builder.SetBody(Encoding.UTF8.GetBytes(body[0].Value()));
        }
        else if (spec.Files().Count > 0 || spec.IsAlwaysMultipart())
        {
            Multipart(builder, form, spec.Files());
        }
        else
        {
            builder.SetContentType("application/x-www-form-urlencoded");
            // Form values a=1 and b="x y" give "a=1&b=x%20y"; which of the two build calls below
            // runs depends on withBody, not on this body.
            builder.SetBody(Encoding.UTF8.GetBytes(Encode(form)));
        }
        // A request timeout of 0 with a client timeout of 5000 gives 5000; when both are 0 the
        // builder's timeout is left unset.
        int timeout = spec.GetTimeout() > 0 ? spec.GetTimeout() : this.timeout;
        if (timeout > 0)
        {
            builder.SetTimeout(timeout);
        }
        builder.SetCredentials(spec.GetCredentials());
        builder.SetAllowAutoRedirect(this.followRedirects);
        builder.SetClientCertificates(this.certificates);
        if (this.proxy != null)
        {
            builder.SetProxy(this.proxy);
        }
        // Takes the request's stream writer, which may be null, before the named build call that
        // follows.
        builder.BuildRequest(spec.GetResponseWriter());
        RequestHandle handle = new RequestHandle();
        Action<ResponseWrapper> done = response =>
        {
            // The request is attached first so that DeserializerBase can read its root element
            // from the response.
            response.SetRequest(request);
            if (spec.GetResponseCallback() != null)
            {
                spec.GetResponseCallback()(response);
            }
            callback(response, handle);
        };
        handle.Request(withBody ? builder.BuildNamedRequestWithBody(done, method) : builder.BuildNamedRequest(done, method));
        return handle;
    }

    private static List<IRequestParameter> Of(RequestSpec spec, ElementFlags kind)
    {
        // Matches on the group's text, which is the enum member's name such as "Header", and keeps
        // the parameters in the order they were added.
        return spec.Parameters().FindAll(parameter => parameter.Group() == kind.ToString());
    }

    private static string Encode(List<IRequestParameter> parameters)
    {
        // Names and values are both percent-escaped; an empty list gives an empty string.
        return string.Join("&", parameters.ConvertAll(parameter => Uri.EscapeDataString(parameter.Name()) + "=" + Uri.EscapeDataString(parameter.Value())));
    }

    private static void Multipart(IWebRequestBuilder builder, List<IRequestParameter> form, List<FileParameter> files)
    {
        // Each body gets a new boundary: five dashes followed by the GUID's 32 hex digits.
        string boundary = "-----" + Guid.NewGuid().ToString("N");
        MemoryStream body = new MemoryStream();
        foreach (IRequestParameter parameter in form)
        {
            // Form fields come before files, and names and values are written as they are, without
            // escaping.
            Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + parameter.Name() + "\"\r\n\r\n" + parameter.Value() + "\r\n");
        }
        foreach (FileParameter file in files)
        {
            Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Name() + "\"; filename=\"" + file.FileName() + "\"\r\nContent-Type: " + (file.ContentType() ?? "application/octet-stream") + "\r\n\r\n");
            body.Write(file.Content(), 0, file.Content().Length);
            Write(body, "\r\n");
        }
        Write(body, "--" + boundary + "--\r\n");
        builder.SetContentType("multipart/form-data; boundary=" + boundary);
        builder.SetBody(body.ToArray());
    }

    private static void Write(Stream stream, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }
}
