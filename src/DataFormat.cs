/// <summary>
/// The format a request body is serialized in.
/// </summary>
public enum DataFormat
{
    Json,
    Xml
}
