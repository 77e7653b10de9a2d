using System.Threading.Tasks;
using Refit;

namespace Sydavex
{
    /// <summary>
    /// Client for the web app host, kept apart from the API client.
    /// </summary>
    public interface ISydavexWeb
    {
        /// <summary>
        /// The route hard-codes videoId=1, and Refit also appends the videoId argument.
        /// </summary>
        [Post("/App/Vimeo?videoId=1")]
        Task<string> GetVideoResponse([Query]int videoId);
    }
}
