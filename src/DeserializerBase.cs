/*
 * Converts response content into a new T. Deserialize asks the subclass for a start node, and Read
 * walks that node recursively. It turns text into enums, dates and primitives and collects array
 * items into lists or arrays. Other types are created with their parameterless constructor, and
 * the writable properties that member names find are set. Subclasses supply only the node access:
 * Root, Text, Members and Items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// What the JSON and XML deserializers share: their settings, and the filling of a new object from
/// a tree of data, whose names find their properties through CaseVariants.
/// </summary>
public abstract class DeserializerBase : IDeserializer
{
    private string ns;
    /// <summary>
    /// Null means DateTime.Parse in the invariant culture; otherwise dates must match this exact
    /// format.
    /// </summary>
    private string dateFormat;
    private string contentType;

    protected DeserializerBase(string contentType)
    {
        this.contentType = contentType;
    }

    public T Deserialize<T>(IResponseBase response)
    {
        // The response carries its request once ApiClient has attached it; without one, no root
        // element is looked up.
        IRequestSpec request = ((ResponseWrapper)response).Request();
        return (T)this.Read(this.Root(response.Content(), request == null ? null : request.RootElement()), typeof(T));
    }

    /// <summary>
    /// The node to start from: the document's root, or the element that rootElement names.
    /// </summary>
    protected abstract object Root(string content, string rootElement);

    /// <summary>
    /// A node's value as text, null for a null value.
    /// </summary>
    protected abstract string Text(object node);

    protected abstract IEnumerable<KeyValuePair<string, object>> Members(object node);

    protected abstract IEnumerable<object> Items(object node);

    private object Read(object node, Type type)
    {
        string text = this.Text(node);
        // An int? target is read as int, so null text for it still gives null.
        type = Nullable.GetUnderlyingType(type) ?? type;
        // Empty text gives null only for value types; for a string it stays empty.
        if (text == null || (text.Length == 0 && type.IsValueType))
        {
            return null;
        }
        if (type.IsEnum)
        {
            // Enum names match regardless of case.
            return Enum.Parse(type, text, true);
        }
        if (type == typeof(DateTime))
        {
            return this.dateFormat == null ? DateTime.Parse(text, CultureInfo.InvariantCulture) : DateTime.ParseExact(text, this.dateFormat, CultureInfo.InvariantCulture);
        }
        if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
        {
            // The invariant culture is used, so "1.5" reads as 1.5 whatever the machine's culture.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        if (type.IsArray || typeof(IList).IsAssignableFrom(type))
        {
            Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            // Items are gathered in a List of the item type; for an array target they are then
            // copied into an array of exactly the count read.
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (object item in this.Items(node))
            {
                list.Add(this.Read(item, itemType));
            }
            if (!type.IsArray)
            {
                return list;
            }
            Array array = Array.CreateInstance(itemType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        object result = Activator.CreateInstance(type);
        foreach (KeyValuePair<string, object> member in this.Members(node))
        {
            // Members with no matching property, or with a read-only one, are skipped without
            // error.
            PropertyInfo property = CaseVariants.FindProperty(type, member.Key);
            if (property != null && property.CanWrite)
            {
                property.SetValue(result, this.Read(member.Value, property.PropertyType));
            }
        }
        return result;
    }

    public string Namespace()
    {
        return this.ns;
    }

    public void Namespace(string value)
    {
        this.ns = value;
    }

    public string DateFormat()
    {
        return this.dateFormat;
    }

    public void DateFormat(string value)
    {
        this.dateFormat = value;
    }

    public string ContentType()
    {
        return this.contentType;
    }

    public void ContentType(string value)
    {
        this.contentType = value;
    }
}
