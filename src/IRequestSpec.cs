/*
 * Describes one outgoing request: its method, resource, data format, headers, parameters, files,
 * body, credentials, timeout and response callback. The Add methods return IRequestSpec, so calls
 * can be chained.
 */
using System;
using System.IO;
using System.Net;

public interface IRequestSpec
{
    void SetAlwaysMultipart(bool alwaysMultipart);

    void AddParameter(IRequestParameter parameter);

    void RemoveParameter(IRequestParameter parameter);

    /// <summary>
    /// There are two SetResponseCallback overloads: this one is given a Stream, and the last one is
    /// given an IResponseBase.
    /// </summary>
    void SetResponseCallback(Action<Stream> writer);

    void SetMethod(RestSharp.Method method);

    void SetResource(string resource);

    void SetDataFormat(DataFormat format);

    void RemoveHeader(string name);

    /// <summary>
    /// Resource has a getter/setter overload pair besides SetResource, and RootElement uses the
    /// same pair style.
    /// </summary>
    string Resource();

    void Resource(string resource);

    string RootElement();

    void RootElement(string rootElement);

    void SetCredentials(ICredentials credentials);

    void SetTimeout(int timeout);

    void SetSerialized(bool serialized);

    IRequestSpec AddHeader(string name, string value);

    IRequestSpec AddFileBytes(string name, byte[] bytes, string fileName);

    IRequestSpec AddFileBytesWithType(string name, byte[] bytes, string fileName, string contentType);

    /// <summary>
    /// AddUrlSegment takes the value before the name, unlike the other Add methods.
    /// </summary>
    IRequestSpec AddUrlSegment(object value, string name);

    IRequestSpec AddObject(object value);

    IRequestSpec AddObjectFields(object value, string[] fields);

    IRequestSpec AddBody(object body);

    IRequestSpec AddFile(FileParameter file);

    IRequestSpec AddParameterValue(string name, object value);

    IRequestSpec AddParameterWithEncoding(string name, object value, ElementFlags flags);

    IRequestSpec AddCookie(string name, string value);

    IRequestSpec AddQuery(string name, string value);

    IRequestSpec AddQueryString(string name, string value);

    void SetResponseCallback(Action<IResponseBase> callback);
}
