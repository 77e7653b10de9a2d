/*
 * Shows a modal page with a patient's name, date of birth and gender, and lets the provider send
 * an access request through PatientDetailRequestViewModel. The constructor fills the view model
 * from its arguments and Settings.PersonId. OnAppearing adds a Cancel toolbar item once. The
 * request, back and Cancel actions close the modal. The request and back actions, and
 * OnDisappearing, also broadcast "ResetStatusBarColor" to the App.
 */
using Sydavex.services;
using Sydavex.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientDetailRequest : TabDetailPage
    {
        private PatientDetailRequestViewModel _vm;
        public PatientDetailRequest(string patientName, string patientDob, string patientGender)
        {
            try
            {
                InitializeComponent();
                // The view model comes from the BindingContext set by the XAML, so this must
                // follow InitializeComponent. If the context is not this view model type, this
                // line or the next throws and the catch only logs it.
                _vm = (PatientDetailRequestViewModel)BindingContext;
                _vm.PersonId = Settings.PersonId;
                _vm.PatientNameText = patientName;
                _vm.PatientDobText = patientDob;
                _vm.PatientGenderText = patientGender;
                // Starts empty so OnAppearing can use its count to tell whether Cancel was already
                // added.
                LeftToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();

            }
            catch (Exception ex)
            {
                LogAPIException(ex, "Patient detail consent", "constructor");
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // On iOS this count stops a second Cancel on later appearances. Elsewhere the item
                // goes to ToolbarItems and this list stays empty, so the ToolbarItems check below
                // is what prevents duplicates.
                if (LeftToolbarItems.Count == 0)
                {
                    ToolbarItem leftToolbarItem = new ToolbarItem() { Text = "Cancel", Priority = 1, Order = ToolbarItemOrder.Primary };
                    leftToolbarItem.Command = new Command(async (r) =>
                    {
                        await Navigation.PopModalAsync();
                    });
                    // iOS places Cancel in LeftToolbarItems, while other platforms use the
                    // standard ToolbarItems.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        LeftToolbarItems.Add(leftToolbarItem);
                    }
                    else
                    {
                        if (ToolbarItems.Count == 0)
                        {
                            ToolbarItems.Add(leftToolbarItem);
                        }                        
                    }

                }
            }
            catch (Exception ex)
            {
                LogAPIException(ex, "Patient detail consent", "on appearing event");
            }
        }

        private async void RequestAccess_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                App app = (App)Application.Current;
                ShowLoader();
                // On success the loader hides, the status bar color is reset, and the modal
                // closes. If SendRequest throws, the pop is skipped and the page stays open.
                await _vm.SendRequest();
                HideLoader();
                MessagingCenter.Send<App>(app, "ResetStatusBarColor");
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Hiding the loader here keeps it from staying on screen after a failed request.
                HideLoader();
                await HandleAsyncException(ex, "Patient detail consent", "agree button event");
            }
        }

        private async void BackImageButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                MessagingCenter.Send<App>((App)Application.Current, "ResetStatusBarColor");
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                LogAPIException(ex, "Patient detail consent", "back button event");
            }
        }

        /// <summary>
        /// This is async void, so the pop below is not awaited by whatever raises OnDisappearing.
        /// </summary>
        protected override async void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                MessagingCenter.Send<App>((App)Application.Current, "ResetStatusBarColor");
                // Cancel, Back and Request pop the page themselves; only a page still on top of
                // the modal stack is popped here.
                if (Navigation.ModalStack.LastOrDefault() == this)
                    await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                LogAPIException(ex, "Patient detail consent", "back button event");
            }
        }
    }
}
