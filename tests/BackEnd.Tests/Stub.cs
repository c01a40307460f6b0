using System.Net;
using System.Net.Sockets;
using System.Text.Json;

/// <summary>
/// The stub service, started once on a free loopback port for all the tests.
/// </summary>
internal static class Stub
{
    internal static readonly string Url = Start();

    internal static string FreeUrl()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    /// <summary>
    /// What the stub says it received.
    /// </summary>
    internal static JsonElement Received(IResponseBase response)
    {
        return JsonDocument.Parse(response.Content()).RootElement;
    }

    private static string Start()
    {
        string url = FreeUrl();
        EchoServer.Start(url);
        return url;
    }
}
