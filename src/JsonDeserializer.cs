/*
 * Gives DeserializerBase its view of a parsed JSON document. The start node is the property named
 * by the root element when the top level has one, and the whole document otherwise. Strings yield
 * their contents and JSON null yields null. Every other value yields its raw JSON text, so numbers
 * and booleans reach the conversions as text.
 */
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Fills a new object from a JSON response, parsed with System.Text.Json.
/// </summary>
public class JsonDeserializer : DeserializerBase
{
    public JsonDeserializer() : base("application/json")
    {
    }

    protected override object Root(string content, string rootElement)
    {
        JsonElement root = JsonDocument.Parse(content).RootElement;
        JsonElement element;
        return rootElement != null && root.TryGetProperty(rootElement, out element) ? element : root;
    }

    protected override string Text(object node)
    {
        JsonElement element = (JsonElement)node;
        return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Null ? null : element.GetRawText();
    }

    protected override IEnumerable<KeyValuePair<string, object>> Members(object node)
    {
        foreach (JsonProperty property in ((JsonElement)node).EnumerateObject())
        {
            yield return new KeyValuePair<string, object>(property.Name, property.Value);
        }
    }

    protected override IEnumerable<object> Items(object node)
    {
        foreach (JsonElement item in ((JsonElement)node).EnumerateArray())
        {
            yield return item;
        }
    }
}
