using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using Xunit;

public class DeserializerTests
{
    private readonly ApiClient client = new ApiClient();

    public DeserializerTests()
    {
        this.client.BaseUrl(Stub.Url);
    }

    public class Person
    {
        public string FirstName { get; set; }

        public DateTime Born { get; set; }

        public int? Age { get; set; }

        public Address Home { get; set; }

        public List<string> Tags { get; set; }
    }

    public class Address
    {
        public string City { get; set; }
    }

    /// <summary>
    /// The body string is marked as serialized, so the echo returns it as the response content to
    /// be parsed.
    /// </summary>
    private RequestSpec Echo(DataFormat format, string body)
    {
        RequestSpec request = new RequestSpec();
        request.SetMethod(Method.POST);
        request.SetResource("echo");
        request.SetDataFormat(format);
        request.SetSerialized(true);
        request.AddBody(body);
        return request;
    }

    [Fact]
    public void FillsObjectsFromJsonAndXml()
    {
        // snake_case keys fill PascalCase properties. A null age leaves the int? null.
        RequestSpec json = this.Echo(DataFormat.Json, "{\"first_name\":\"Ada\",\"born\":\"2026-12-13\",\"age\":null,\"home\":{\"city\":\"Turin\"},\"tags\":[\"a\",\"b\"]}");
        // Here the values come from attributes and hyphenated element names; city is an attribute
        // on home.
        RequestSpec xml = this.Echo(DataFormat.Xml, "<person age=\"36\"><first-name>Ada</first-name><home city=\"Turin\"/><tags><tag>a</tag><tag>b</tag></tags></person>");
        RequestSpec dated = this.Echo(DataFormat.Json, "{\"Born\":\"13/12/2026\"}");
        TaskCompletionSource<ITypedResponse<Person>> done = new TaskCompletionSource<ITypedResponse<Person>>();
        JsonDeserializer formatted = new JsonDeserializer();
        // "13/12/2026" in the dated body only parses with this format.
        formatted.DateFormat("dd/MM/yyyy");

        Person fromJson = this.client.ExecuteAsync<Person>(json).Result.GetData();
        this.client.ExecuteTypedWithKey<Person>(xml, (response, handle) => done.SetResult(response), "PUT");
        Person fromXml = done.Task.Result.GetData();

        Assert.Equal(new DateTime(2026, 12, 13), fromJson.Born);
        Assert.Null(fromJson.Age);
        Assert.Equal(36, fromXml.Age);
        foreach (Person person in new[] { fromJson, fromXml })
        {
            Assert.Equal("Ada", person.FirstName);
            Assert.Equal("Turin", person.Home.City);
            Assert.Equal(new[] { "a", "b" }, person.Tags);
        }
        Assert.Equal(new DateTime(2026, 12, 13), formatted.Deserialize<Person>(this.client.ExecuteWithKey(dated, "POST")).Born);
    }

    [Fact]
    public void StartsAtTheRootElementAfterTheCallback()
    {
        // The content is XML although the format is JSON.
        RequestSpec request = this.Echo(DataFormat.Json, "<reply><person><FirstName>Ada</FirstName></person><FirstName>Bob</FirstName></reply>");
        request.RootElement("person");
        // This runs before deserializing. The XML reader is then used and starts at the first
        // person element, giving Ada, not Bob.
        request.SetResponseCallback((Action<IResponseBase>)(response => response.ContentType("text/xml")));

        Assert.Equal("Ada", this.client.ExecuteGenericWithKey<Person>(request, "POST").GetData().FirstName);
    }

    [Fact]
    public void ReportsContentThatDoesNotParse()
    {
        // Truncated JSON gives null data and a recorded error instead of a throw.
        ITypedResponse<Person> response = this.client.ExecuteRawAsyncBasic<Person>(this.Echo(DataFormat.Json, "{\"first_name\":"));

        Assert.Null(response.GetData());
        Assert.NotNull(response.ErrorMessage());
        Assert.NotNull(((ResponseWrapper)response).Exception());
    }
}
