/*
 * Shows the privacy policy page from Settings.WebURL in a web view, with the loader covering each
 * page load.
 */
namespace Sydavex.provider
{
    using System;
    using Sydavex.services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]

    /// <summary>
    /// Use to view the privacy policies offered by SydavexWeb.
    /// </summary>
    public partial class PrivacyPolicy : BasePage
    {
        public PrivacyPolicy()
        {
            try
            {
                this.InitializeComponent();
                // The loader shown here stays up until the first navigation finishes and
                // webOnEndNavigating hides it.
                this.ShowLoader();
                this.Browser.Source = Settings.WebURL + "Home/PrivacyPolicy";
            }
            catch (Exception exception)
            {
                this.LogException(exception, "privacy policy", "constructor");
                this.ShowToast();
            }
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Every navigation, including links followed inside the page, shows the loader
                // again.
                this.ShowLoader();
            }
            catch (Exception exception)
            {
                this.HideLoader();
                this.LogException(exception, "privacy policy", "webOnNavigating event");
            }
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Runs whether the load succeeded or failed, so a page that fails to load still
                // drops the loader.
                this.HideLoader();
            }
            catch (Exception exception)
            {
                this.HideLoader();
                this.LogException(exception, "privacy policy", "webOnEndNavigating event");
            }
        }
    }
}
