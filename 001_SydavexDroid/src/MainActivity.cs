using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Sydavex.Droid.Telemedicine;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Droid
{
    /// <summary>
    /// Started by SplashActivity; hosts the shared app, which always opens on the login screen from here.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            // Set before the app starts, since Dashboard and the call handlers use them unguarded.
            App.TelemedicineService = new TelemedicineService();
            App.TelemedicineAppSupport = new TelemedicineAppSupport();

            XLabs.Ioc.Resolver.SetResolver(new XLabs.Ioc.SimpleContainer().Register<XLabs.Platform.Device.IDevice>(t => Services.AndroidDevice.CurrentDevice).GetResolver());

            LoadApplication(new App(false));
        }
    }
}
