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

        HttpWebRequest request = builder.BuildRequestWithAuth(done.SetResult);
        ResponseWrapper response = done.Task.Result;

        Assert.Equal("PATCH", request.Method);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode());
        Assert.Equal("PATCH", Stub.Received(response).GetProperty("method").GetString());
        Assert.Equal("hello", Stub.Received(response).GetProperty("body").GetString());
        Assert.Equal("one", Stub.Received(response).GetProperty("headers").GetProperty("X-Test").GetString());
    }

    [Fact]
    public void ReturnsErrorsInTheResponse()
    {
        IWebRequestBuilder builder = new RequestFactory().CreateRequest();
        builder.SetUri(new Uri(Stub.Url + "status/404"));
        ResponseWrapper notFound = builder.GetResponse();
        builder.SetUri(new Uri(Stub.FreeUrl()));
        ResponseWrapper refused = builder.GetResponse();

        Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode());
        Assert.Equal("status 404", notFound.Content());
        Assert.Null(notFound.Exception());
        Assert.NotNull(refused.ErrorMessage());
        Assert.IsType<WebException>(refused.Exception());
    }
}
