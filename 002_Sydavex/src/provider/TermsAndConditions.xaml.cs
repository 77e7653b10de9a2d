/*
 * Loads the terms-of-service page into a web view, calling ShowLoader whenever navigation starts
 * and HideLoader when it ends; any exception is logged with the page and step name, then a toast
 * is shown.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditions : BasePage
    {
        public TermsAndConditions()
        {
            try
            {
                InitializeComponent();
                // The loader goes up before Source is set so it covers the first load, and
                // webOnEndNavigating takes it down.
                ShowLoader();
                // The path is appended with no separator, so WebURL must end with a slash.
                Browser.Source = Sydavex.services.Settings.WebURL + "Home/TermsOfService";
            }
            catch (System.Exception ex)
            {
                LogException(ex, "terms and conditions", "constructor");
                ShowToast();
            }
        }

        void webOnNavigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            try
            {
                ShowLoader();
            }
            catch (System.Exception ex)
            {
                // HideLoader runs here so a failed ShowLoader does not leave the page waiting on a
                // loader.
                HideLoader();
                LogException(ex, "terms and conditions", "webOnNavigating event");
                ShowToast();
            }
        }

        void webOnEndNavigating(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            try
            {
                HideLoader();
            }
            catch (System.Exception ex)
            {
                HideLoader();
                LogException(ex, "terms and conditions", "webOnEndNavigating event");
                ShowToast();
            }
        }
    }
}
