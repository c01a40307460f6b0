using System;
using System.Collections.Generic;

/// <summary>
/// A response's headers, looked up by name without regard to case.
/// </summary>
public class HeaderCollection : Dictionary<string, string>
{
    public HeaderCollection() : base(StringComparer.OrdinalIgnoreCase)
    {
    }
}
