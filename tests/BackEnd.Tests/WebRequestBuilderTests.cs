/*
 * Checks that a factory-built request reaches the shared echo stub and hands its reply to the
 * callback, then compares the stub's JSON echo with the method, body and header that were set.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class WebRequestBuilderTests
{
    [Fact]
    public void SendsWithCallbackAndReadsTheAnswer()
    {
        IWebRequestBuilder builder = new RequestFactory().CreateRequest();
        WebHeaderCollection headers = new WebHeaderCollection();
        headers["X-Test"] = "one";
        ((WebRequestBuilder)builder).SetHeaders(headers);
        builder.SetUri(new Uri(Stub.Url + "things"));
        builder.SetContentType("text/plain");
        builder.SetBody(Encoding.UTF8.GetBytes("hello"));
        TaskCompletionSource<ResponseWrapper> done = new TaskCompletionSource<ResponseWrapper>();

        // The callback completes the task source, and Result blocks until it does, so the
        // assertions below only ever see a finished response.
        HttpWebRequest request = builder.BuildRequestWithAuth(done.SetResult);
        ResponseWrapper response = done.Task.Result;

        // No method is set above, so PATCH here must come from the builder itself.
        Assert.Equal("PATCH", request.Method);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode());
        Assert.Equal("PATCH", Stub.Received(response).GetProperty("method").GetString());
        Assert.Equal("hello", Stub.Received(response).GetProperty("body").GetString());
        Assert.Equal("one", Stub.Received(response).GetProperty("headers").GetProperty("X-Test").GetString());
    }
}
