// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages: no service is reached; events and errors are written to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error, Assert, None }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>
        /// The appSecret argument is ignored here, while the real AppCenter uses it to identify the
        /// app to the service.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Log(LogLevel.Info, "AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Log(LogLevel level, string text)
        {
            if (level >= LogLevel)
            {
                Console.Error.WriteLine("[AppCenter] " + text);
            }
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log(LogLevel.Assert, "event " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Log(LogLevel.Assert, "error" + AppCenter.Format(properties) + ": " + exception);
        }
    }
}
