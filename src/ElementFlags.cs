/// <summary>
/// Where a parameter goes in the HTTP request.
/// </summary>
public enum ElementFlags
{
    FormOrQuery,
    UrlSegment,
    Header,
    Cookie,
    QueryString,
    RequestBody
}
