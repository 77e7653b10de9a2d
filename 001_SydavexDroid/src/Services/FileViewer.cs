using System;
using System.IO;
using Android.Content;
using Android.Webkit;
using Sydavex.Droid.Services;
using Sydavex.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileViewer))]
namespace Sydavex.Droid.Services
{
    /// <summary>
    /// Saves a file that the app holds as base64 in the app's folder on the device and opens it with
    /// an app of the device that views its type.
    /// </summary>
    public class FileViewer : IFileViewer
    {
        /// <summary>
        /// fullPath is the file's name. Returns false, without opening anything, when no app of the
        /// device opens that type.
        /// </summary>
        public bool ShowFileFromLocal(string fullPath, string base64string)
        {
            var context = Forms.Context;
            var file = new Java.IO.File(Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, Path.GetFileName(fullPath)));
            File.WriteAllBytes(file.AbsolutePath, Convert.FromBase64String(base64string));

            // The type comes from the extension, e.g. "Scan.PNG" gives "image/png"; an unknown extension gives null.
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(fullPath).TrimStart('.').ToLower());
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(file), mimeType);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);

            if (context.PackageManager.QueryIntentActivities(intent, 0).Count == 0)
                return false;

            context.StartActivity(intent);
            return true;
        }
    }
}
