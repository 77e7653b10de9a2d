// Stands in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util (Mono.Android):
// the context, the package manager (package name and version, read from the app assembly's metadata as the
// manifest would give them) and the display metrics of a 1080 x 2340 phone at density 2.625.
using System;
using System.Linq;
using System.Reflection;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;

namespace Android.Content
{
    public abstract class Context
    {
        /// <summary>
        /// Taken from the assembly's ApplicationId metadata, or else the lower-cased assembly name,
        /// not from an installed package.
        /// </summary>
        public virtual string PackageName => Manifest("ApplicationId") ?? GetType().Assembly.GetName().Name.ToLowerInvariant();

        public PackageManager PackageManager => new PackageManager(this);

        public Resources Resources { get; } = new Resources();

        public void StartActivity(Type type)
        {
            StartActivityCore(type);
        }

        internal abstract void StartActivityCore(Type type);

        /// <summary>The app's folder on shared storage: $SYDAVEX_DATA_DIR/files/&lt;type&gt;.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Environment.GetEnvironmentVariable("SYDAVEX_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sydavex-device");
            dir = System.IO.Path.Combine(dir, "files", type ?? "");
            System.IO.Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        /// <summary>Hands the intent to a viewer app of the device; the screen shows what it opened.</summary>
        public void StartActivity(Intent intent)
        {
            // Android throws ActivityNotFoundException when nothing resolves the intent, but this
            // stub throws InvalidOperationException. When something does resolve it, the stub only
            // records the intent's data address and starts no activity.
            if (PackageManager.QueryIntentActivities(intent, 0).Count == 0)
                throw new InvalidOperationException("No Activity found to handle " + intent);
            Xamarin.Forms.Forms.OpenedUris.Add(new System.Uri(intent.Data.ToString()));
        }

        internal string Manifest(string key)
        {
            return GetType().Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        readonly Context _context;

        internal PackageManager(Context context)
        {
            _context = context;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Android throws PackageManager.NameNotFoundException for an unknown package, but this
            // stub throws InvalidOperationException. It knows only its own package.
            if (packageName != _context.PackageName)
                throw new InvalidOperationException("Package not found: " + packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = _context.Manifest("ApplicationDisplayVersion") ?? "1.0",
                VersionCode = int.TryParse(_context.Manifest("ApplicationVersion"), out var code) ? code : 1
            };
        }

        /// <summary>The device's apps that view files, by the MIME type (prefix) they take.</summary>
        static readonly string[] Viewers = { "image/", "text/", "application/pdf" };

        public System.Collections.Generic.IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return Viewers.Where(v => intent.Action == Intent.ActionView && intent.Type != null && intent.Type.StartsWith(v))
                .Select(v => new ResolveInfo()).ToList();
        }
    }

    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 2.625f };
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            // Sp is scaled by Density here, where Android uses ScaledDensity, which follows the
            // font scale.
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }
}
