// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: LoadApplication starts the app and the
// activity holds the AppCompat toolbar (id Resource.Id.toolbar of the app) whose menu mirrors the toolbar items.
using System;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        public Application Application { get; private set; }

        /// <summary>The app bar; the device fills its menu with the toolbar items of the page shown.</summary>
        public Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Toolbar = new Toolbar(this) { Id = ToolbarId() };
            AddView(Toolbar);
        }

        protected void LoadApplication(Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            application.SendStart();
        }

        int ToolbarId()
        {
            // The layout names the bar @+id/toolbar; its number is in the app's Resource.Id class.
            var ids = GetType().Assembly.GetType(GetType().Namespace + ".Resource+Id");
            var field = ids?.GetField("toolbar", BindingFlags.Public | BindingFlags.Static);
            return field == null ? 0 : Convert.ToInt32(field.GetValue(null));
        }
    }
}
