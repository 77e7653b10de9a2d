namespace Sydavex.Helpers
{
    /// <summary>
    /// The HTTP status codes the pages branch on.
    /// </summary>
    public enum HttpStatusCodeEnums
    {
        Unauthorized = 401,
        NotFound = 404
    }
}
