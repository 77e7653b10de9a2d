using System;

namespace Sydavex.Helpers
{
    public class AppConstants
    {
        /// <summary>
        /// BaseAPIUrl is used for API Callings.
        /// </summary>
        public static readonly string BaseAPIUrl = FromEnvironment("SYDAVEX_API_URL", "api/v2.2/", "https://api.carelink.example/api/v2.2/");
        /// <summary>
        /// Host root without the versioned path, unlike BaseAPIUrl.
        /// </summary>
        public static readonly string BaseAPILoginUrl = FromEnvironment("SYDAVEX_API_URL", "", "https://api.carelink.example/");
        /// <summary>
        /// Root for the web client; LearnMore builds its Refit client from this address.
        /// </summary>
        public static readonly string BaseWebUrl = FromEnvironment("SYDAVEX_WEB_URL", "", "https://patients.carelink.example/");

        /// <summary>
        /// The host root from the environment variable when it is set, followed by path; the
        /// literal otherwise.
        /// </summary>
        private static string FromEnvironment(string variable, string path, string literal)
        {
            var root = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(root) ? literal : root.TrimEnd('/') + "/" + path;
        }
        #region Analytics

        public const string AnalyticsAndroidAppSecretKey = "<ANDROID_APP_SECRET>";
        public const string AnalyticsIOSAppSecretKey = "<IOS_APP_SECRET>";
        public const string AnalyticsUWPAppSecretKey = "<UWP_APP_SECRET>";

        #endregion
    }
}
