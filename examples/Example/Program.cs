/*
 * Sends a GET with a query value and a header, then a POST of an Item read back as typed data,
 * then the same GET as a task, printing each result; with no URL argument it targets a local
 * address and calls EchoServer.Start on it first.
 */
using System;
using RestSharp;

/// <summary>
/// Calls the service at the base URL given, or without one the echo stub, started here.
/// </summary>
public static class Program
{
    public class Item
    {
        public string Name { get; set; }

        public int Count { get; set; }
    }

    public static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        if (args.Length == 0)
        {
            EchoServer.Start(url);
        }
        ApiClient client = new ApiClient();
        client.BaseUrl(url);
        RequestSpec search = new RequestSpec();
        search.SetResource("search");
        search.AddParameterValue("q", "pens").AddHeader("X-Example", "1");
        ResponseWrapper found = (ResponseWrapper)client.ExecuteWithName(search, "GET");
        Console.WriteLine("GET " + (int)found.StatusCode() + ": " + found.Content());
        RequestSpec post = new RequestSpec();
        post.SetMethod(Method.POST);
        post.SetResource("echo");
        post.AddBody(new Item { Name = "pen", Count = 3 });
        Item item = client.ExecuteRawAsyncBasic<Item>(post).GetData();
        Console.WriteLine("POST read back: " + item.Name + ", " + item.Count);
        Console.WriteLine("Task GET " + (int)((ResponseWrapper)client.ExecuteRawTask(search).Result).StatusCode());
    }
}
