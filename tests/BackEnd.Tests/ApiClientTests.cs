using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using Xunit;

/// <summary>
/// The test class is its own authenticator, so CallsBackWithTheResponseAndHandle can pass this to
/// SetAuthenticator.
/// </summary>
public class ApiClientTests : IAuthenticator
{
    private readonly ApiClient client = new ApiClient();

    public ApiClientTests()
    {
        this.client.BaseUrl(Stub.Url);
    }

    void IAuthenticator.Authenticate(IApiClient client, IRequestSpec request)
    {
        request.AddHeader("Authorization", "Bearer token");
    }

    public class Item
    {
        public string Name { get; set; }

        public int Count { get; set; }
    }

    [Fact]
    public void SendsWhatTheRequestHolds()
    {
        this.client.SetUserAgent("tests/1");
        RequestSpec request = new RequestSpec();
        request.SetResource("items/{id}");
        RequestParameter removed = new RequestParameter("gone", 1, ElementFlags.QueryString);
        request.AddParameter(removed);
        request.AddParameter(new RequestParameter("X-Own", "mine", ElementFlags.Header));
        // Removed before sending, so "gone" must not reach the URL asserted below.
        request.RemoveParameter(removed);
        request.AddUrlSegment(7, "id").AddQuery("q", "a b").AddParameterValue("n", 1.5).AddHeader("X-Kept", "1").AddHeader("X-Dropped", "2").AddCookie("c", "v");
        // Only Count is taken from the object, so Name stays out of the query.
        request.AddObjectFields(new Item { Name = "x", Count = 2 }, new[] { "Count" });
        // The lower-case name still removes X-Dropped, as the final assertion expects.
        request.RemoveHeader("x-dropped");

        JsonElement received = Stub.Received(this.client.ExecuteWithName(request, "GET"));

        // The space in "a b" is sent as %20, and {id} is filled with 7.
        Assert.Equal("/items/7?q=a%20b&n=1.5&Count=2", received.GetProperty("url").GetString());
        JsonElement headers = received.GetProperty("headers");
        Assert.Equal("tests/1", headers.GetProperty("User-Agent").GetString());
        Assert.Equal("1", headers.GetProperty("X-Kept").GetString());
        Assert.Equal("mine", headers.GetProperty("X-Own").GetString());
        Assert.Equal("c=v", headers.GetProperty("Cookie").GetString());
        Assert.False(headers.TryGetProperty("X-Dropped", out _));
    }

    [Fact]
    public void SendsFormValuesAndBodiesForVerbsWithABody()
    {
        RequestSpec form = new RequestSpec();
        // POST with no resource, so the object's fields go as a form body to the base URL in
        // property order.
        form.SetMethod(Method.POST);
        form.AddObject(new Item { Name = "x", Count = 2 });
        RequestSpec json = new RequestSpec();
        json.SetResource("echo");
        json.AddBody(new Item { Name = "j", Count = 1 });
        RequestSpec xml = new RequestSpec();
        xml.SetDataFormat(DataFormat.Xml);
        xml.AddBody(new Item { Name = "x", Count = 3 });

        Assert.Equal("Name=x&Count=2", Stub.Received(this.client.ExecuteRawTask(form).Result).GetProperty("body").GetString());
        // The "PUT" passed here is the verb sent. The echo returns the JSON body and its content
        // type unchanged.
        IResponseBase jsonEcho = this.client.ExecuteWithKey(json, "PUT");
        Assert.Equal("{\"Name\":\"j\",\"Count\":1}", jsonEcho.Content());
        Assert.Equal("application/json", jsonEcho.ContentType());
        JsonElement xmlEcho = Stub.Received(this.client.ExecuteWithKey(xml, "PATCH"));
        Assert.Equal("PATCH", xmlEcho.GetProperty("method").GetString());
        Assert.Contains("<Name>x</Name><Count>3</Count></Item>", xmlEcho.GetProperty("body").GetString());
    }

    [Fact]
    public void UploadsFilesAsMultipart()
    {
        RequestSpec request = new RequestSpec();
        request.SetMethod(Method.POST);
        request.AddParameterValue("field", "value");
        // With no content type given, the part is sent as application/octet-stream.
        request.AddFileBytes("upload", Encoding.UTF8.GetBytes("file data"), "a.txt");
        request.AddFile(new FileParameter("typed", Encoding.UTF8.GetBytes("{}"), "b.json", "application/json"));

        JsonElement received = Stub.Received(this.client.ExecuteRawTask(request).Result);

        Assert.StartsWith("multipart/form-data; boundary=", received.GetProperty("headers").GetProperty("Content-Type").GetString());
        string body = received.GetProperty("body").GetString();
        Assert.Contains("name=\"field\"\r\n\r\nvalue\r\n", body);
        Assert.Contains("name=\"upload\"; filename=\"a.txt\"\r\nContent-Type: application/octet-stream\r\n\r\nfile data\r\n", body);
        Assert.Contains("filename=\"b.json\"\r\nContent-Type: application/json\r\n\r\n{}\r\n", body);
    }

    [Fact]
    public void CallsBackWithTheResponseAndHandle()
    {
        this.client.SetAuthenticator(this);
        TaskCompletionSource<Tuple<IResponseBase, RequestHandle>> done = new TaskCompletionSource<Tuple<IResponseBase, RequestHandle>>();

        // The handle returned here must be the same one the callback receives.
        RequestHandle handle = this.client.ExecuteCallback(new RequestSpec(), (response, sent) => done.SetResult(Tuple.Create(response, sent)));

        Assert.Same(handle, done.Task.Result.Item2);
        Assert.Equal("Bearer token", Stub.Received(done.Task.Result.Item1).GetProperty("headers").GetProperty("Authorization").GetString());
    }

    [Fact]
    public void CancelsTheTaskWhenTheTokenIs()
    {
        RequestSpec request = new RequestSpec();
        request.SetResource("delay/5000");
        // The token fires after 200 ms, well before the 5000 ms delay. The task has to end
        // canceled, not faulted.
        CancellationTokenSource cancel = new CancellationTokenSource(200);

        Task<IResponseBase> task = this.client.ExecuteRawTaskWithToken(request, cancel.Token);

        Assert.ThrowsAny<OperationCanceledException>(() => task.GetAwaiter().GetResult());
        Assert.True(task.IsCanceled);
    }

    [Fact]
    public void StreamsTheBodyToTheWriter()
    {
        RequestSpec request = new RequestSpec();
        MemoryStream written = new MemoryStream();
        // A Stream callback consumes the body, so Content() is null afterwards.
        request.SetResponseCallback((Action<Stream>)(stream => stream.CopyTo(written)));

        IResponseBase response = this.client.ExecuteRawAsyncBasic(request).Result;

        Assert.Equal("GET", JsonDocument.Parse(written.ToArray()).RootElement.GetProperty("method").GetString());
        Assert.Null(response.Content());
    }

    [Fact]
    public void ReturnsStatusesAndFailuresInTheResponse()
    {
        RequestSpec notFound = new RequestSpec();
        notFound.SetResource("status/404");
        RequestSpec redirect = new RequestSpec();
        redirect.SetResource("redirect");
        RequestSpec slow = new RequestSpec();
        slow.SetResource("delay/3000");
        ApiClient impatient = new ApiClient();
        impatient.BaseUrl(Stub.Url);
        // 300 ms against a 3000 ms delay. The timeout comes back as a WebException on the response
        // rather than being thrown.
        impatient.SetTimeout(300);
        ApiClient refused = new ApiClient();
        refused.BaseUrl(Stub.FreeUrl());
        // With redirects off, the 302 is returned as is.
        this.client.SetFollowRedirects(false);

        ResponseWrapper missing = (ResponseWrapper)this.client.ExecuteWithName(notFound, "GET");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode());
        Assert.Equal("status 404", missing.Content());
        Assert.Equal(HttpStatusCode.Found, ((ResponseWrapper)this.client.ExecuteWithName(redirect, "GET")).StatusCode());
        Assert.IsType<WebException>(((ResponseWrapper)impatient.ExecuteWithName(slow, "GET")).Exception());
        // The failed call still completes, and the failure is reported through ErrorMessage.
        Assert.NotNull(refused.ExecuteRawTask(new RequestSpec()).Result.ErrorMessage());
    }
}
