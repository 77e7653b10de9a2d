// Stands in for Xamarin.Forms.Platform.Android's Forms class and ExportRendererAttribute: Init sets Xamarin.Forms up
// for the device (platform services on the main loop, device info, phone idiom, system styles, the properties
// store) and registers the [assembly: ExportRenderer] pairs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>Addresses handed to the system to open (Device.OpenUri), for the device's screen.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices(SynchronizationContext.Current);
            Device.Info = new AndroidDeviceInfo(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            static readonly HashSet<Timer> Timers = new HashSet<Timer>();
            readonly SynchronizationContext _main;
            readonly int _mainThread = Environment.CurrentManagedThreadId;

            public AndroidPlatformServices(SynchronizationContext main)
            {
                // Without a context on the Init thread, the base SynchronizationContext posts work
                // to the thread pool, so there is no single main loop.
                _main = main ?? new SynchronizationContext();
            }

            public bool IsInvokeRequired => Environment.CurrentManagedThreadId != _mainThread;

            /// <summary>
            /// This is always Light, where Android reads the theme from the device configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                _main.Post(_ => action(), null);
            }

            public Ticker CreateTicker()
            {
                return new LoopTicker(_main);
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                // This is always Color.Default, and no Android colour resource is looked up by
                // name.
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await Http.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                // Android's Forms gives isolated storage here, but this stub always throws.
                throw new NotSupportedException("Isolated storage is not available on this device.");
            }

            /// <summary>
            /// This records the address for the screen instead of starting a viewer activity as
            /// Android does.
            /// </summary>
            public void OpenUriAction(Uri uri)
            {
                // The system takes the request on the main thread.
                _main.Post(_ => OpenedUris.Add(uri), null);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => _main.Post(__ =>
                {
                    bool again = false;
                    try
                    {
                        again = callback();
                    }
                    finally
                    {
                        if (again)
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else
                            lock (Timers) Timers.Remove(timer);
                    }
                }, null));
                lock (Timers) Timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // This is a fixed size capped at 100 by 40, where Android measures the native
                // view.
                return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
            }
        }

        class LoopTicker : Ticker
        {
            readonly SynchronizationContext _main;
            Timer _timer;

            public LoopTicker(SynchronizationContext main)
            {
                _main = main;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _main.Post(__ => SendSignals(16), null), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            readonly Android.Util.DisplayMetrics _metrics;

            public AndroidDeviceInfo(Context context)
            {
                _metrics = context.Resources.DisplayMetrics;
            }

            public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

            public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

            public override double ScalingFactor => _metrics.Density;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                // Each style sets only FontSize, where Android builds these styles from the
                // theme's text appearances.
                resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
                resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
                resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
                resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
                resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
                resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
                return resources;
            }

            static Style LabelStyle(double size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                return style;
            }
        }

        // Application.Properties live for the life of the process.
        class PropertiesStore : IDeserializer
        {
            IDictionary<string, object> _saved = new Dictionary<string, object>();

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(_saved));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                _saved = new Dictionary<string, object>(properties);
                return Task.CompletedTask;
            }
        }
    }
}
