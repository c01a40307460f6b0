/// <summary>
/// One file to upload in a multipart/form-data body.
/// </summary>
public class FileParameter
{
    private string name;
    private string fileName;
    private string contentType;
    private byte[] content;

    /// <summary>
    /// The arguments come in the order name, content, file name, content type.
    /// </summary>
    public FileParameter(string name, byte[] content, string fileName, string contentType)
    {
        this.name = name;
        this.content = content;
        this.fileName = fileName;
        this.contentType = contentType;
    }

    public string Name()
    {
        return this.name;
    }

    public string FileName()
    {
        return this.fileName;
    }

    /// <summary>
    /// When this is null, the multipart part declares application/octet-stream.
    /// </summary>
    public string ContentType()
    {
        return this.contentType;
    }

    public byte[] Content()
    {
        // The array itself is returned, and Multipart writes all of its bytes.
        return this.content;
    }
}
