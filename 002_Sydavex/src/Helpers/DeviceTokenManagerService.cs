/*
 * Registers and removes this device's push token with the Sydavex API, refreshes the
 * unread-notification count, and wipes local state on logout. The async calls read tokens, map
 * Device.RuntimePlatform to a DeviceType id, call App.SydavexApi, swallow every exception and
 * report success as a bool. ForceLogout and RedirectToLogin clear Application.Current.Properties
 * and Settings but carry the device token across the clear, so it outlives a logout.
 */
namespace Sydavex.Helpers
{
    using System.Threading.Tasks;
    using Sydavex.Models;
    using Sydavex.services;
    using Xamarin.Forms;

    /// <summary>
    /// Use to save device token to our database with extra details.
    /// </summary>
    public class DeviceTokenManagerService
    {
        public DeviceTokenManagerService()
        {
        }

        /// <summary>
        /// Use to save device token api calling.
        /// </summary>
        public static async Task<bool> subscribeToken()
        {
            // Returns true only after the API call completes without throwing; a missing device or
            // auth token, or any exception, gives false.
            try
            {
                var apioperation = App.SydavexApi;
                var token = Settings.Token;

                if (!string.IsNullOrEmpty(Settings.DeviceToken) && !string.IsNullOrEmpty(token))
                {
                    short deviceTypeId;

                    // Platforms other than iOS, Android and UWP fall back to the Android id.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            deviceTypeId = (short)DeviceType.IOS;
                            break;
                        case Device.Android:
                            deviceTypeId = (short)DeviceType.Android;
                            break;
                        case Device.UWP:
                            deviceTypeId = (short)DeviceType.UWP;
                            break;
                        default:
                            deviceTypeId = (short)DeviceType.Android;
                            break;
                    }

                    // IsAccepted is sent as true on every call.
                    SubscribeDeviceToken saveDeviceToken = new SubscribeDeviceToken()
                    {
                        DeviceToken = Settings.DeviceToken,
                        IsAccepted = true,
                        DeviceTypeId = deviceTypeId
                    };

                    await apioperation.SubscribeDeviceToken(token, saveDeviceToken);
                    return true;
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Force full-screen views to close and return to the normal view whenever user logs out of the application.
        /// </summary>
        public static void ForceLogout()
        {
            try
            {
                // Sent before anything is cleared, so the synchronous part of any subscriber still
                // sees the current Settings.
                MessagingCenter.Send((App)Application.Current, "UnsubscribeAndLogout");
                // The device token is copied out before ClearSettings and written back after it,
                // so only it survives the wipe.
                var values = new[] { Settings.DeviceToken };
                Application.Current.Properties.Clear();
                Settings.ClearSettings();
                Settings.DeviceToken = values[0];
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Use to remove device token and unsubscribed the notifications when user logged out of the application.
        /// </summary>
        public static async Task<bool> UnSubscribeToken(string[] values)
        {
            // values must hold the auth token at index 0 and the device token at index 1; a null
            // or shorter array throws inside the try and yields false.
            try
            {
                var apioperation = App.SydavexApi;
                string token = values[0];
                string deviceToken = values[1];

                // Both tokens come from the caller, not from Settings, so the call does not depend
                // on Settings still holding them.
                if (!string.IsNullOrEmpty(deviceToken) && !string.IsNullOrEmpty(token))
                {
                    short deviceTypeId;

                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            deviceTypeId = (short)DeviceType.IOS;
                            break;
                        case Device.Android:
                            deviceTypeId = (short)DeviceType.Android;
                            break;
                        case Device.UWP:
                            deviceTypeId = (short)DeviceType.UWP;
                            break;
                        default:
                            deviceTypeId = (short)DeviceType.Android;
                            break;
                    }

                    await apioperation.UnSubscribeDeviceToken(token, deviceToken, deviceTypeId);
                    return true;
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Use to get all unread notifications count.
        /// </summary>
        public static async Task<bool> GetUnreadNotificationCount()
        {
            // Returns false when there is no auth token, the response is null, or the call throws;
            // the previously stored count is then left unchanged.
            try
            {
                var apioperation = App.SydavexApi;
                var token = Settings.Token;
                if (!string.IsNullOrEmpty(token))
                {
                    var response = await apioperation.GetNotificationsCount(token);
                    if (response != null)
                    {
                        // Stored under the UnreadNotificationCount key in
                        // Application.Current.Properties, which ForceLogout and RedirectToLogin
                        // both clear.
                        Application.Current.Properties["UnreadNotificationCount"] = response.UnReadNotifications;
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        public static void RedirectToLogin()
        {
            try
            {
                // Both tokens are captured but only the device token at index 1 is written back,
                // so the auth token stays cleared afterward.
                var values = new[] { Settings.Token, Settings.DeviceToken };
                Application.Current.Properties.Clear();
                Settings.ClearSettings();
                Settings.DeviceToken = values[1];
            }
            catch (System.Exception)
            {
            }
        }
    }
}
