/// <summary>
/// Declares one parameterless Flush method for internal implementers.
/// </summary>
internal interface IFlushable
{
    void Flush();
}
