namespace Sydavex
{
    /// <summary>
    /// HTTP status codes the pages switch on.
    /// </summary>
    public static class StatusCodes
    {
        public const int Status401Unauthorized = 401;
    }
}
