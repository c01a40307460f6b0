namespace RestSharp
{
    /// <summary>
    /// Values are explicit, and GET = 0 is the default for an unset field. Changing the numbers
    /// changes every stored or cast value.
    /// </summary>
    public enum Method
    {
        /// <summary>
        /// GET
        /// </summary>
        GET = 0,

        /// <summary>
        /// POST
        /// </summary>
        POST = 1,

        /// <summary>
        /// PUT
        /// </summary>
        PUT = 2,

        /// <summary>
        /// DELETE
        /// </summary>
        DELETE = 3,

        /// <summary>
        /// HEAD
        /// </summary>
        HEAD = 4,

        /// <summary>
        /// OPTIONS
        /// </summary>
        OPTIONS = 5,

        /// <summary>
        /// PATCH
        /// </summary>
        PATCH = 6,
    }
}
