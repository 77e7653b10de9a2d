using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Sydavex.telemedicine.Model;
using Sydavex.telemedicine.Provider.Messages;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Messages : BasePage
	{
		/// <summary>
		/// Messages page for the provider app; layout comes from the compiled XAML, so controls
		/// exist only after the constructor runs.
		/// </summary>
		public Messages ()
		{
			// Must run first in the constructor, because named XAML elements are null until it
			// builds them.
			InitializeComponent ();
		}
    }
}
