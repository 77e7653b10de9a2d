// Stands in for the Android SDK's part in viewing a file with another app (Mono.Android): Intent and its
// flags, ResolveInfo, Android.Net.Uri, Java.IO.File and MimeTypeMap (a short extension -> MIME type table).
// The device's apps that view files (PackageManager.Viewers) take images, text and PDF; starting one shows
// the file as opened on the device's screen.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 268435456 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public override string ToString() => "Intent { act=" + Action + " dat=" + Data + " typ=" + Type + " }";
    }
}

namespace Android.Content.PM
{
    public class ResolveInfo
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => _text;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["bmp"] = "image/bmp", ["gif"] = "image/gif",
            ["txt"] = "text/plain", ["xml"] = "text/xml", ["html"] = "text/html", ["pdf"] = "application/pdf", ["zip"] = "application/zip"
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && Types.TryGetValue(extension, out var type) ? type : null;
    }
}
