/// <summary>
/// A named request value with a data type and group; FormatValue turns an object into text.
/// </summary>
public interface IRequestParameter
{
    string Value();

    string FormatValue(object obj);

    void Value(string value);

    string Name();

    void Name(string name);

    string DataType();

    void DataType(string dataType);

    string Group();

    void Group(string group);
}
