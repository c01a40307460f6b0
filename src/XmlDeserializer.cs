using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Fills a new object from an XML response, parsed with System.Xml.Linq: from the attributes and
/// child elements of each element, the latter in Namespace() when it is set.
/// </summary>
public class XmlDeserializer : DeserializerBase
{
    public XmlDeserializer() : base("application/xml")
    {
    }

    /// <summary>
    /// Without rootElement this is the document root. Otherwise it is the first element in document
    /// order, the root included, whose local name matches and that passes InNamespace. If none
    /// matches, it falls back to the document root rather than null.
    /// </summary>
    protected override object Root(string content, string rootElement)
    {
        XElement root = XDocument.Parse(content).Root;
        if (rootElement == null)
        {
            return root;
        }
        foreach (XElement element in root.DescendantsAndSelf())
        {
            if (this.InNamespace(element) && element.Name.LocalName == rootElement)
            {
                return element;
            }
        }
        return root;
    }

    protected override string Text(object node)
    {
        XAttribute attribute = node as XAttribute;
        return attribute != null ? attribute.Value : ((XElement)node).Value;
    }

    /// <summary>
    /// Attributes come first and skip the namespace check. Child elements outside Namespace() are
    /// left out. An attribute and a child with the same local name both appear.
    /// </summary>
    protected override IEnumerable<KeyValuePair<string, object>> Members(object node)
    {
        foreach (XAttribute attribute in ((XElement)node).Attributes())
        {
            yield return new KeyValuePair<string, object>(attribute.Name.LocalName, attribute);
        }
        foreach (XElement child in ((XElement)node).Elements())
        {
            if (this.InNamespace(child))
            {
                yield return new KeyValuePair<string, object>(child.Name.LocalName, child);
            }
        }
    }

    /// <summary>
    /// Items are not filtered by namespace, unlike Members.
    /// </summary>
    protected override IEnumerable<object> Items(object node)
    {
        return ((XElement)node).Elements();
    }

    private bool InNamespace(XElement element)
    {
        // A null Namespace() accepts every element.
        return this.Namespace() == null || element.Name.NamespaceName == this.Namespace();
    }
}
