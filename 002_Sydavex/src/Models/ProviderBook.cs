using System.Collections.Generic;

namespace Sydavex.Models
{
    /// <summary>
    /// One page of the provider book; TotalNumberOfRecords counts all pages. Results must not be null.
    /// </summary>
    public class ProviderBookListResponseModel
    {
        public List<ProviderBookListResponse> Results { get; set; }
        public int TotalNumberOfRecords { get; set; }
    }

    public class ProviderBookListResponse
    {
        public long ProviderId { get; set; }
        /// <summary>
        /// The user name a video call goes to.
        /// </summary>
        public string Email { get; set; }
        public string ProviderFullName { get; set; }
        public string PracticeName { get; set; }
        public string Specialty { get; set; }
    }
}
