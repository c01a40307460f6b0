/// <summary>
/// A response with the data deserialized from its content.
/// </summary>
public class TypedResponse<T> : ResponseWrapper, ITypedResponse<T>
{
    private T data;

    public TypedResponse(ResponseWrapper response) : base(response)
    {
    }

    public T GetData()
    {
        return this.data;
    }

    public void SetData(T data)
    {
        this.data = data;
    }
}
