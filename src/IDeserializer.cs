/// <summary>
/// Turns a response into a T, with namespace, date format and content type as get/set pairs.
/// </summary>
public interface IDeserializer
{
    T Deserialize<T>(IResponseBase response);

    string Namespace();

    void Namespace(string value);

    string DateFormat();

    void DateFormat(string value);

    string ContentType();

    void ContentType(string value);
}
