/*
 * Composes a message to an associated patient, either as a new message or as a reply, and sends it
 * through the API. Each constructor takes the view model from the XAML binding context and sets up
 * the recipient picker and the subject controls. Picker selection writes the recipient id into the
 * view model. Send_Clicked validates the view model, then SendMessage builds the request.
 * SendMessage hides the loader and rethrows on failure, so Send_Clicked's handlers report errors.
 * The page closes itself with PopModalAsync on Cancel, on the back button and after a successful
 * send.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels;
using Sydavex.Models;
using Refit;
using System.Threading.Tasks;
using Sydavex.services;
using Sydavex.Helpers;

namespace Sydavex.provider
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewMessage : TabDetailPage
    {
        /// <summary>
        /// Set in every constructor right after InitializeComponent by casting BindingContext, so
        /// the XAML must assign a NewMessageViewModel or the cast fails.
        /// </summary>
        private NewMessageViewModel _vm;

        /// <summary>
        /// New-message mode, with a free recipient choice, an editable subject and a ReplyMessageId
        /// of 0.
        /// </summary>
        public NewMessage(List<AssociatedPatient> associatedPatientList)
        {
            InitializeComponent();
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            HideLoader();
            _vm = (NewMessageViewModel)BindingContext;
            _vm.AssociatedPatientList = associatedPatientList;
            _vm.ReplyMessageId = 0;
            _vm.PageTitle = "New Message";
            _vm.Subject = null;
            pickerToUserId.ItemsSource = associatedPatientList;
            // Preselects the first patient, so an empty list throws here; ToUserId is filled only
            // through OnSelectedIndexChanged.
            pickerToUserId.SelectedItem = associatedPatientList[0];
            lblSubject.Text = "Subject:";
            txtSubject.IsVisible = true;
            txtSubjectLbl.IsVisible = false;
        }

        /// <summary>
        /// Same as the first constructor, except that the recipient is fixed to the given patient
        /// and the picker is disabled.
        /// </summary>
        public NewMessage(List<AssociatedPatient> associatedPatientList, AssociatedPatient associatedPatient)
        {
            InitializeComponent();
            HideLoader();
            _vm = (NewMessageViewModel)BindingContext;
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            _vm.AssociatedPatientList = associatedPatientList;
            _vm.ReplyMessageId = 0;
            _vm.Subject = null;
            _vm.PageTitle = "New Message";
            pickerToUserId.ItemsSource = associatedPatientList;
            pickerToUserId.SelectedItem = associatedPatient;
            pickerToUserId.IsEnabled = false;
            lblSubject.Text = "Subject:";
            txtSubject.IsVisible = true;
            txtSubjectLbl.IsVisible = false;
        }

        /// <summary>
        /// Reply mode: the subject comes from the original message and is shown read-only in a
        /// label instead of the entry, and replyMessageId is carried into the send request.
        /// </summary>
        public NewMessage(List<AssociatedPatient> associatedPatientList, AssociatedPatient associatedPatient, long replyMessageId,string subject)
        {
            InitializeComponent();
            HideLoader();
            _vm = (NewMessageViewModel)BindingContext;
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            _vm.AssociatedPatientList = associatedPatientList;
            _vm.ReplyMessageId = replyMessageId;
            _vm.Subject = subject;
            _vm.PageTitle = "Reply Message";
            lblSubject.Text = "Re:";
            txtSubject.IsVisible = false;
            lblSubject.MinimumWidthRequest = 20;
            // The desktop idiom gets a wider fixed width for the shortened "Re:" caption.
            if(Device.Idiom == TargetIdiom.Desktop)
            {
                lblSubject.WidthRequest = 40;
            }
            
            txtSubjectLbl.IsVisible = true;
            pickerToUserId.ItemsSource = associatedPatientList;
            pickerToUserId.SelectedItem = associatedPatient;
            pickerToUserId.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing can run many times, so the Count check stops the Cancel button from
            // being added again each time the page reappears.
            if (LeftToolbarItems.Count == 0)
            {
                var customBackButton = new ToolbarItem
                {
                    Text = "Cancel",
                    Priority = 1,
                    Order = ToolbarItemOrder.Primary, Command = new Command(async r=> {
                        await Navigation.PopModalAsync();
                    })
                };

                // iOS shows Cancel through LeftToolbarItems; other platforms use the standard
                // ToolbarItems, and only when no item is already there.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    LeftToolbarItems.Add(customBackButton);
                }
                else
                {
                    if (ToolbarItems.Count == 0)
                    {
                        ToolbarItems.Add(customBackButton);
                    }
                }
            }

        }
        protected async void Send_Clicked(object sender, EventArgs e)
        {           
            try
            {
                // The recipient is checked first, then subject and body; each failed check shows
                // an alert and returns before any request is made.
                if (string.IsNullOrEmpty(_vm.ToUserId))
                {
                    await DisplayAlert(services.Settings.DisplayAlertTitle, "Please select a patient", "Continue");
                    return;
                }
                if (string.IsNullOrEmpty(_vm.Subject) || string.IsNullOrEmpty(_vm.Message))
                {
                    await DisplayAlert(services.Settings.DisplayAlertTitle, "Please fill out both subject and message", "Continue");
                    return;
                }

                await SendMessage();
            }
            catch (ApiException aex)
            {
                HideLoader();
                int code = (int)aex.StatusCode;
                // An Unauthorized status is passed to HandleAPIException; any other API status is
                // logged and answered with a toast.
                if (code == (int)HttpStatusCodeEnums.Unauthorized)
                {
                    HandleAPIException(code);
                }
                else
                {
                    LogAPIException(aex, "new message", "send message click event");
                    ShowToast();
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "new-message", "send message click event");
            }
        }

        protected async void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // SelectedIndex is -1 when nothing is selected, which leaves ToUserId unchanged.
                if (selectedIndex != -1)
                {
                    AssociatedPatient user = (AssociatedPatient)picker.ItemsSource[selectedIndex];
                    if (user != null)
                        _vm.ToUserId = user.UserId.ToString();
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "new-message", "OnSelectedIndexChanged event");
            }
        }

        private void BackImageButton_Clicked(object sender, EventArgs e)
        {
            // The pop is started without awaiting it.
            Navigation.PopModalAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The editor fills the height left under the toolbar and address area, for example 800
            // - 60 - 140 = 600.
            txtMessage.HeightRequest = height - toolBar.Height - addressArea.Height;
            txtMessage.WidthRequest = width;
        }

        async Task SendMessage()
        {
            try
            {
                ShowLoader();
                // All fields are copied from the view model; a ReplyMessageId of 0 marks a new
                // message, not a reply.
                Models.SendMessage request = new Models.SendMessage();
                request.ToUserId = _vm.ToUserId;
                request.Subject =_vm.Subject;
                request.Body = _vm.Message;
                request.ReplyMessageId = _vm.ReplyMessageId;
                // The page closes only when the response is not null. Any exception here is
                // passed on after hiding the loader, so the caller's handlers report it.
                var response = await App.SydavexApi.SendMessage(services.Settings.Token, request);
                HideLoader();
                if (response != null)
                {
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception)
            {
                HideLoader();
                throw;
            }
        }
    }

}
