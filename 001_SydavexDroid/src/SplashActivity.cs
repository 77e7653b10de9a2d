/*
 * Launcher activity that shows the splash theme, installs a VM policy built with no checks and
 * starts MainActivity; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.OS;

namespace Sydavex.Droid
{
    
     
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)] 


    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
