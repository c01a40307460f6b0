/// <summary>
/// Extends IResponseBase with a typed data value, read by GetData and set by SetData.
/// </summary>
public interface ITypedResponse<T> : IResponseBase
{
    T GetData();

    void SetData(T data);
}
