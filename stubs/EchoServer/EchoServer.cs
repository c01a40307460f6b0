// A stand-in for the REST service a caller of the library talks to: a small HttpListener server
// that answers with what it received, for the tests and the example.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Answers /status/N with status N, /delay/MS after MS milliseconds, /redirect with a 302 to /,
/// /echo with the request's own body and content type, and any other path with a JSON object of
/// the verb, URL, headers and body it received.
/// </summary>
public static class EchoServer
{
    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        Start(prefix);
        Console.WriteLine("Listening on " + prefix + " until stopped.");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
        return listener;
    }

    private static async Task Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
        MemoryStream body = new MemoryStream();
        request.InputStream.CopyTo(body);
        if (path[0] == "delay")
        {
            await Task.Delay(int.Parse(path[1]));
            path[0] = "";
        }
        byte[] answer = body.ToArray();
        if (path[0] == "status")
        {
            response.StatusCode = int.Parse(path[1]);
            answer = Encoding.UTF8.GetBytes("status " + path[1]);
        }
        else if (path[0] == "redirect")
        {
            response.Redirect("/");
        }
        else if (path[0] == "echo")
        {
            response.ContentType = request.ContentType;
        }
        else
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers[name] = request.Headers[name];
            }
            Dictionary<string, object> received = new Dictionary<string, object>();
            received["method"] = request.HttpMethod;
            received["url"] = request.Url.PathAndQuery;
            received["headers"] = headers;
            received["body"] = Encoding.UTF8.GetString(answer);
            answer = JsonSerializer.SerializeToUtf8Bytes(received);
            response.ContentType = "application/json";
        }
        try
        {
            response.OutputStream.Write(answer, 0, answer.Length);
            response.Close();
        }
        catch (Exception)
        {
            // The caller has gone: it aborted or timed out.
        }
    }
}
