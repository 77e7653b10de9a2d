/*
 * Holds the analytics app secret keys for Android and iOS as constants.
 */
namespace Sydavex.Droid.Common
{
    public class AppConsts
    {
        public const string AnalyticsAndroidAppSecretKey = "YOUR_ANDROID_APP_SECRET";
        public const string AnalyticsIOSAppSecretKey = "YOUR_IOS_APP_SECRET";
    }
}
