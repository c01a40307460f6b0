public interface IRequestParameter
{
    string Value();

    string FormatValue(object obj);

    void Value(string s);

    string Name();

    void Name(string s);

    string DataType();

    void DataType(string s);

    string Group();

    void Group(string s);
}
