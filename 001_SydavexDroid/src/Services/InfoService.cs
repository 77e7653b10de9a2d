/*
 * Reports package and version details and the screen size in density-independent units, reading
 * all of them from Forms.Context on each access.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Webkit;
using Sydavex.Interfaces;
using Xamarin.Forms;

namespace Sydavex.Droid.Services
{
    public class InfoService : IInfoService
    {
        public string PackageName => Forms.Context.PackageName;

        public string AppVersionName
        {
            get
            {
                var context = Forms.Context;
                // GetPackageInfo with flags 0 asks for no extra sections, and the lookup is
                // repeated on every read.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public int AppVersionCode
        {
            get
            {
                var context = Forms.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            }
        }

        public double DeviceScreenWidth
        {
            get
            {
                DisplayMetrics metrics = Forms.Context.Resources.DisplayMetrics;
                // Pixel count divided by density gives dp: 1080 pixels at density 2.625 gives
                // 411.43.
                return (metrics.WidthPixels / metrics.Density);
            }
        }

        public double DeviceScreenHeight
        {
            get
            {
                DisplayMetrics metrics = Forms.Context.Resources.DisplayMetrics;
                return (metrics.HeightPixels / metrics.Density);
            }
        }



    }
}
