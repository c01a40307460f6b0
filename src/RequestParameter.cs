using System;
using System.Globalization;

/// <summary>
/// One parameter of a request; its group names the ElementFlags kind that says where it goes.
/// </summary>
public class RequestParameter : IRequestParameter
{
    private string name;
    private string value;
    private string dataType;
    private string group;

    public RequestParameter(string name, object value, ElementFlags group)
    {
        this.name = name;
        this.value = this.FormatValue(value);
        this.group = group.ToString();
    }

    /// <summary>
    /// The text that is sent for a value: empty for null, numbers and dates in the invariant
    /// culture.
    /// </summary>
    public string FormatValue(object obj)
    {
        IFormattable formattable = obj as IFormattable;
        return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : obj == null ? "" : obj.ToString();
    }

    public string Value()
    {
        return this.value;
    }

    public void Value(string value)
    {
        this.value = value;
    }

    public string Name()
    {
        return this.name;
    }

    public void Name(string name)
    {
        this.name = name;
    }

    public string DataType()
    {
        return this.dataType;
    }

    public void DataType(string dataType)
    {
        this.dataType = dataType;
    }

    public string Group()
    {
        return this.group;
    }

    public void Group(string group)
    {
        this.group = group;
    }
}
