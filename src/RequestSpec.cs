/*
 * Collects everything ApiClient needs to send one request: the verb and resource, a list of
 * parameters tagged with an ElementFlags group, files, and per-request settings. Each Add method
 * appends to these lists and returns this for chaining, and ApiClient later sorts the parameters
 * by group. AddBody serializes at the moment it is called, so SetDataFormat and SetSerialized
 * affect only bodies added after them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// A request for ApiClient to send: GET with a JSON body until set otherwise.
/// </summary>
public class RequestSpec : IRequestSpec
{
    private RestSharp.Method method;
    private string resource;
    private DataFormat dataFormat;
    /// <summary>
    /// DeserializerBase reads this back through the response's request to choose its starting node.
    /// </summary>
    private string rootElement;
    private ICredentials credentials;
    /// <summary>
    /// Zero or less leaves the client's timeout in force.
    /// </summary>
    private int timeout;
    /// <summary>
    /// When true, AddBody sends the body's ToString() text unchanged.
    /// </summary>
    private bool serialized;
    /// <summary>
    /// Forces a multipart body even with no files, unless a body parameter exists.
    /// </summary>
    private bool alwaysMultipart;
    private List<IRequestParameter> parameters = new List<IRequestParameter>();
    private List<FileParameter> files = new List<FileParameter>();
    private Action<Stream> responseWriter;
    private Action<IResponseBase> responseCallback;

    public void SetAlwaysMultipart(bool alwaysMultipart)
    {
        this.alwaysMultipart = alwaysMultipart;
    }

    public bool IsAlwaysMultipart()
    {
        return this.alwaysMultipart;
    }

    public void AddParameter(IRequestParameter parameter)
    {
        this.parameters.Add(parameter);
    }

    public void RemoveParameter(IRequestParameter parameter)
    {
        this.parameters.Remove(parameter);
    }

    public List<IRequestParameter> Parameters()
    {
        // The live list is returned, so changes made through it, such as an authenticator's, are
        // sent.
        return this.parameters;
    }

    public List<FileParameter> Files()
    {
        return this.files;
    }

    public void SetResponseCallback(Action<Stream> writer)
    {
        // This overload, taking a stream action, sets the writer that ApiClient passes to
        // BuildRequest.
        this.responseWriter = writer;
    }

    public Action<Stream> GetResponseWriter()
    {
        return this.responseWriter;
    }

    public void SetResponseCallback(Action<IResponseBase> callback)
    {
        // ApiClient calls this with each response before the caller's own callback.
        this.responseCallback = callback;
    }

    public Action<IResponseBase> GetResponseCallback()
    {
        return this.responseCallback;
    }

    public void SetMethod(RestSharp.Method method)
    {
        this.method = method;
    }

    public RestSharp.Method GetMethod()
    {
        return this.method;
    }

    public void SetResource(string resource)
    {
        this.resource = resource;
    }

    public string Resource()
    {
        return this.resource;
    }

    public void Resource(string resource)
    {
        this.resource = resource;
    }

    public void SetDataFormat(DataFormat format)
    {
        this.dataFormat = format;
    }

    public string RootElement()
    {
        return this.rootElement;
    }

    public void RootElement(string rootElement)
    {
        this.rootElement = rootElement;
    }

    public void SetCredentials(ICredentials credentials)
    {
        this.credentials = credentials;
    }

    public ICredentials GetCredentials()
    {
        return this.credentials;
    }

    public void SetTimeout(int timeout)
    {
        this.timeout = timeout;
    }

    public int GetTimeout()
    {
        return this.timeout;
    }

    public void SetSerialized(bool serialized)
    {
        this.serialized = serialized;
    }

    public void RemoveHeader(string name)
    {
        // Removes every header parameter with that name, ignoring case, and leaves parameters of
        // other groups alone.
        this.parameters.RemoveAll(p => p.Group() == ElementFlags.Header.ToString() && string.Equals(p.Name(), name, StringComparison.OrdinalIgnoreCase));
    }

    public IRequestSpec AddHeader(string name, string value)
    {
        return this.AddParameterWithEncoding(name, value, ElementFlags.Header);
    }

    public IRequestSpec AddFileBytes(string name, byte[] bytes, string fileName)
    {
        // With no content type, the part is sent as application/octet-stream.
        return this.AddFileBytesWithType(name, bytes, fileName, null);
    }

    public IRequestSpec AddFileBytesWithType(string name, byte[] bytes, string fileName, string contentType)
    {
        return this.AddFile(new FileParameter(name, bytes, fileName, contentType));
    }

    public IRequestSpec AddFile(FileParameter file)
    {
        // Any file makes ApiClient send a multipart body, unless a body parameter was added.
        this.files.Add(file);
        return this;
    }

    public IRequestSpec AddUrlSegment(object value, string name)
    {
        // The value comes first; the name is the placeholder written in braces in the resource.
        return this.AddParameterWithEncoding(name, value, ElementFlags.UrlSegment);
    }

    public IRequestSpec AddObject(object value)
    {
        return this.AddObjectFields(value, null);
    }

    /// <summary>
    /// Adds the properties named, or with no names all, that have a value.
    /// </summary>
    public IRequestSpec AddObjectFields(object value, string[] fields)
    {
        // Takes the public properties of the runtime type: Item { Name = "pen", Count = 3 } adds
        // Name=pen and Count=3 as form-or-query values, and names in fields must match exactly.
        foreach (PropertyInfo property in value.GetType().GetProperties())
        {
            object propertyValue = property.GetValue(value);
            if (propertyValue != null && (fields == null || Array.IndexOf(fields, property.Name) >= 0))
            {
                this.AddParameterValue(property.Name, propertyValue);
            }
        }
        return this;
    }

    /// <summary>
    /// Serializes the body in the data format, unless SetSerialized(true) said it is already text.
    /// </summary>
    public IRequestSpec AddBody(object body)
    {
        // This text is used unchanged only when serialized is set; otherwise it is replaced below.
        string text = body.ToString();
        if (!this.serialized && this.dataFormat == DataFormat.Json)
        {
            // Serializing by the runtime type includes the properties of derived classes.
            text = JsonSerializer.Serialize(body, body.GetType());
        }
        else if (!this.serialized)
        {
            // Without the declaration, which would name UTF-16 for text that is sent as UTF-8.
            StringWriter writer = new StringWriter();
            using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(body.GetType()).Serialize(xml, body);
            }
            text = writer.ToString();
        }
        RequestParameter parameter = new RequestParameter(null, text, ElementFlags.RequestBody);
        // The body has no name, and its content type follows the data format even when the text
        // came in already serialized.
        parameter.DataType(this.dataFormat == DataFormat.Json ? "application/json" : "application/xml");
        this.parameters.Add(parameter);
        return this;
    }

    public IRequestSpec AddParameterValue(string name, object value)
    {
        // Form-or-query values go to the URL or to the form body, as ApiClient's Send decides.
        return this.AddParameterWithEncoding(name, value, ElementFlags.FormOrQuery);
    }

    public IRequestSpec AddParameterWithEncoding(string name, object value, ElementFlags flags)
    {
        // Values are turned into text here, at add time: 1.5 becomes "1.5" in the invariant
        // culture, and null becomes an empty string.
        this.parameters.Add(new RequestParameter(name, value, flags));
        return this;
    }

    public IRequestSpec AddCookie(string name, string value)
    {
        return this.AddParameterWithEncoding(name, value, ElementFlags.Cookie);
    }

    public IRequestSpec AddQuery(string name, string value)
    {
        // AddQuery and AddQueryString add the same kind of parameter.
        return this.AddParameterWithEncoding(name, value, ElementFlags.QueryString);
    }

    public IRequestSpec AddQueryString(string name, string value)
    {
        return this.AddParameterWithEncoding(name, value, ElementFlags.QueryString);
    }
}
