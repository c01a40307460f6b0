/// <summary>
/// Reader that exposes readiness, its current value, and Reset to start over.
/// </summary>
internal interface IResettableReader
{
    bool IsReady();

    object GetValue();

    void Reset();
}
