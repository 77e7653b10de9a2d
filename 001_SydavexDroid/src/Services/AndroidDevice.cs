using System;
using XLabs.Platform.Device;
using XLabs.Platform.Services;

namespace Sydavex.Droid.Services
{
    /// <summary>
    /// The XLabs device of the Android head, registered with the XLabs resolver by MainActivity;
    /// the patient profile dials through its phone service.
    /// </summary>
    public class AndroidDevice : IDevice
    {
        public static AndroidDevice CurrentDevice { get; } = new AndroidDevice();

        public IPhoneService PhoneService { get; } = new PhoneService();
    }

    public class PhoneService : IPhoneService
    {
        /// <summary>
        /// Hands the number to the device's dialer as a tel: address; the user places the call.
        /// </summary>
        public void DialNumber(string number)
        {
            Xamarin.Forms.Device.OpenUri(new Uri("tel:" + number));
        }
    }
}
