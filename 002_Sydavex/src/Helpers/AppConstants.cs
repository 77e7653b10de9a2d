namespace Sydavex.Helpers
{
    public class AppConstants
    {
        /// <summary>
        /// BaseAPIUrl is used for API Callings.
        /// </summary>
        public const string BaseAPIUrl = "https://api.carelink.example/api/v2.2/";
        /// <summary>
        /// Host root without the versioned path, unlike BaseAPIUrl.
        /// </summary>
        public const string BaseAPILoginUrl = "https://api.carelink.example/";
        /// <summary>
        /// Root for the web client; LearnMore builds its Refit client from this address.
        /// </summary>
        public const string BaseWebUrl = "https://patients.carelink.example/";
        #region Analytics

        public const string AnalyticsAndroidAppSecretKey = "<ANDROID_APP_SECRET>";
        public const string AnalyticsIOSAppSecretKey = "<IOS_APP_SECRET>";
        public const string AnalyticsUWPAppSecretKey = "<UWP_APP_SECRET>";

        #endregion
    }
}
