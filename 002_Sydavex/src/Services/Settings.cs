/*
 * Keeps the app's persisted preferences and session values as static properties over the
 * Plugin.Settings store. Each property pairs a constant key with a default: the getter returns the
 * saved value, or the default when nothing is saved, and the setter saves at once. Other code
 * reads these directly, for example Token for API calls and UserName when the video hub connection
 * is built. ClearSettings wipes the session values at sign-out but keeps the user name when
 * remember-me is on.
 */
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace Sydavex.services
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// This is resolved on every access rather than cached, so each read or write goes to
        /// whatever store CrossSettings.Current returns at that moment.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        #region Setting Constants

        private const string SearchBarHeightKey = "SearchbarHeight";
        /// <summary>
        /// Until a height is saved the getter returns -1, so readers must be ready for a negative
        /// value.
        /// </summary>
        private static readonly double SearchBarHeightDefault = -1d;

        private const string ApiUrlKey = "ApiUrl";
        /// <summary>
        /// These defaults read AppConstants once, when the class is first initialised. A value
        /// saved through ApiUrl or WebURL takes precedence over them from then on.
        /// </summary>
        private static readonly string ApiUrlDefault = Sydavex.Helpers.AppConstants.BaseAPIUrl;

        private const string WebUrlKey = "WebURL";
        private static readonly string WebURLDefault = Sydavex.Helpers.AppConstants.BaseWebUrl;

        private const string UserNameKey = "UserName";
        private static readonly string UserNameDefault = string.Empty;

        private const string PasswordKey = "Password";
        private static readonly string PasswordDefault = string.Empty;

        private const string PracticeNameKey = "PracticeName";
        private static readonly string PracticeNameDefault = string.Empty;

        private const string UserImageKey = "UserImage";
        private static readonly string UserImageDefault = string.Empty;

        private const string TokenKey = "Token";
        private static readonly string TokenDefault = string.Empty;

        private const string PersonIdKey = "PersonId";
        private static readonly string PersonIdDefault = string.Empty;

        private const string FontSizeKey = "FontSize";
        private static readonly int FontSizeDefault = 18;

        private const string RefreshTokenKey = "RefreshToken";
        /// <summary>
        /// This default and DeviceToken's are null, unlike the empty-string defaults above. Readers
        /// get null until a value is saved, but get an empty string once ClearSettings has written
        /// one.
        /// </summary>
        private static readonly string RefreshTokenDefault = null;

        private const string DeviceTokenKey = "DeviceToken";
        private static readonly string DeviceTokenDefault = null;

        private const string RememberMeKey = "RememberMe"; 
        private static readonly bool RememberMeDefault = false;

        private const string DisplayAlertTitleKey = "DisplayAlertTitle";
        private static readonly string DisplayAlertTitleDefault = "SydaVex MD";

        /// <summary>
        /// Saved values are found by these key strings, not by the constant names. Changing a
        /// string, such as "SupportEmailKey" or "TimerIntervalKeyKey", makes earlier saved values
        /// unreachable, and the default comes back.
        /// </summary>
        private const string SupportEmailKey = "SupportEmailKey";
        private static readonly string SupportEmailDefault = "support@telehealth.example";
       

        private const string NoInternetConnectivityKey = "NoInternetConnectivity";
        private static readonly string NoInternetConnectivityDefault = "Please check your internet connectivity";
        private const string CompanyNameKey = "CompanyNameKey";
        private  static readonly string CompanyNameDefault = "SydaVex";
        private const string TimerIntervalKey = "TimerIntervalKeyKey";
        /// <summary>
        /// Being a long, this value selects the long overloads of GetValueOrDefault and
        /// AddOrUpdateValue, so TimerInterval is stored as a long.
        /// </summary>
        private static long TimerIntervalDefault = 60000;

        private const string PageSizeKey = "PageSize";
        private static readonly int PageSizeDefault = 50;
        
        private const string NotFoundMessageKey = "NotFoundMessage";
        private static readonly string NotFoundMessageDefault = "The resource you are looking for does not exist.";




        #endregion

        /// <summary>
        /// Every property follows this pattern: reading never writes the default into the store,
        /// and the setter persists immediately, so there is no separate save step.
        /// </summary>
        public static double SearchBarHeight
        {
            get { return AppSettings.GetValueOrDefault(SearchBarHeightKey, SearchBarHeightDefault); }
            set { AppSettings.AddOrUpdateValue(SearchBarHeightKey, value); }
        }

        public static int PageSize
        {
            get { return AppSettings.GetValueOrDefault(PageSizeKey, PageSizeDefault); }
            set { AppSettings.AddOrUpdateValue(PageSizeKey, value); }
        }
        public static string WebURL
        {
            get { return AppSettings.GetValueOrDefault(WebUrlKey, WebURLDefault); }
            set { AppSettings.AddOrUpdateValue(WebUrlKey, value); }
        }

        public static string ApiUrl
        {
            get { return AppSettings.GetValueOrDefault(ApiUrlKey, ApiUrlDefault); }
            set { AppSettings.AddOrUpdateValue(ApiUrlKey, value); }
        }

        public static string UserName
        {
            get { return AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault); }
            set { AppSettings.AddOrUpdateValue(UserNameKey, value); }
        }

        public static string Password
        {
            get { return AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault); }
            set { AppSettings.AddOrUpdateValue(PasswordKey, value); }
        }

        public static string PracticeName
        {
            get { return AppSettings.GetValueOrDefault(PracticeNameKey, PracticeNameDefault); }
            set { AppSettings.AddOrUpdateValue(PracticeNameKey, value); }
        }

        public static string UserImage
        {
            get { return AppSettings.GetValueOrDefault(UserImageKey, UserImageDefault); }
            set { AppSettings.AddOrUpdateValue(UserImageKey, value); }
        }

        /// <summary>
        /// CommonService passes this to each API call. After ClearSettings those calls send an
        /// empty token.
        /// </summary>
        public static string Token
        {
            get { return AppSettings.GetValueOrDefault(TokenKey, TokenDefault); }
            set { AppSettings.AddOrUpdateValue(TokenKey, value); }
        }

        public static string PersonId
        {
            get { return AppSettings.GetValueOrDefault(PersonIdKey, PersonIdDefault); }
            set { AppSettings.AddOrUpdateValue(PersonIdKey, value); }
        }

        public static int FontSize
        {
            get { return AppSettings.GetValueOrDefault(FontSizeKey, FontSizeDefault); }
            set { AppSettings.AddOrUpdateValue(FontSizeKey, value); }
        }

        public static string RefreshToken
        {
            get { return AppSettings.GetValueOrDefault(RefreshTokenKey, RefreshTokenDefault); }
            set { AppSettings.AddOrUpdateValue(RefreshTokenKey, value); }
        }

        public static string DeviceToken
        {
            get { return AppSettings.GetValueOrDefault(DeviceTokenKey, DeviceTokenDefault); }
            set { AppSettings.AddOrUpdateValue(DeviceTokenKey, value); }
        }

        /// <summary>
        /// ClearSettings never writes this flag, so it survives sign-out.
        /// </summary>
        public static bool RememberMe
        {
            get { return AppSettings.GetValueOrDefault(RememberMeKey, RememberMeDefault); }
            set { AppSettings.AddOrUpdateValue(RememberMeKey, value); }
        }

        public static string DisplayAlertTitle
        {
            get { return AppSettings.GetValueOrDefault(DisplayAlertTitleKey, DisplayAlertTitleDefault); }
            set { AppSettings.AddOrUpdateValue(DisplayAlertTitleKey, value); }
        }

        public static string SupportEmail
        {
            get { return AppSettings.GetValueOrDefault(SupportEmailKey, SupportEmailDefault); }
            set { AppSettings.AddOrUpdateValue(SupportEmailKey, value); }
        }
        public static string NoInternetConnectivity
        {
            get { return AppSettings.GetValueOrDefault(NoInternetConnectivityKey, NoInternetConnectivityDefault); }
            set { AppSettings.AddOrUpdateValue(NoInternetConnectivityKey, value); }
        }

        public static string CompanyName
        {
            get { return AppSettings.GetValueOrDefault(CompanyNameKey, CompanyNameDefault); }
            set { AppSettings.AddOrUpdateValue(CompanyNameKey, value); }
        }

        public static string NotFoundMessage
        {
            get { return AppSettings.GetValueOrDefault(NotFoundMessageKey, NotFoundMessageDefault); }
            set { AppSettings.AddOrUpdateValue(NotFoundMessageKey, value); }
        }

        public static long TimerInterval
        {
            get { return AppSettings.GetValueOrDefault(TimerIntervalKey, TimerIntervalDefault); }
            set { AppSettings.AddOrUpdateValue(TimerIntervalKey, value); }
        }

        /// <summary>
        /// Called at sign-out; it reads App.Locator.SignInViewModel, so the locator must already
        /// exist. The view model's RememberMe decides what happens, not the stored flag. When the
        /// view model's flag is true, the saved UserName goes into its Email and the saved
        /// RememberMe is copied back into it. So a view model set to true while the stored flag is
        /// false ends up false.
        /// </summary>
        public static void ClearSettings()
        {
            if (App.Locator.SignInViewModel.RememberMe)
            {
                App.Locator.SignInViewModel.Email = UserName;
                App.Locator.SignInViewModel.RememberMe = RememberMe;
            }
            else
            {
                // Only the user name depends on remember-me.
                UserName = string.Empty;
            }

            // These four are cleared in every case. Writing empty strings instead of removing the
            // keys means the getters return "" afterwards rather than their defaults.
            Token = string.Empty;
            RefreshToken = string.Empty;
            PersonId = string.Empty;
            Password = string.Empty;
        }
    }
}
