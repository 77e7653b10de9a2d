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
        /// Refit appends the videoId argument to the route as its query.
        /// </summary>
        [Post("/App/Vimeo")]
        Task<string> GetVideoResponse([Query]int videoId);
    }
}
