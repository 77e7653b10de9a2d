/*
 * Sends a forgot-password request for an entered email and moves the user to the reset-password
 * screen when the server accepts it. Each constructor builds a view model whose two commands call
 * back into this page, then makes it the binding context. OnAppearing adds a Cancel item that
 * closes the modal. The recover handler reads the email from that shared view model, calls it with
 * the stored token, and shows either the server's message or a numbered list of model errors.
 * ShowValidationErrors copies the first Email validation error into view-model display properties.
 */
using GalaSoft.MvvmLight.Command;
using Sydavex.Models;
using Sydavex.services;
using Sydavex.ViewModels;
using MvvmValidation;
using Newtonsoft.Json;
using Refit;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverPassword : BasePage
    {
        /// <summary>
        /// Holds the email and validation state read by the command handlers and the tap handler;
        /// it is also the binding context.
        /// </summary>
        RecoverPasswordViewModel _vm;

        public RecoverPassword()
        {
            try
            {
                InitializeComponent();

                _vm = new RecoverPasswordViewModel
                {
                    ShowValidationErrorsCommand = new RelayCommand(ShowValidationErrors),
                    RecoverPasswordCommand = new RelayCommand(RecoverPassword_Clicked)
                };

                // Starts empty so OnAppearing's count check adds the Cancel item exactly once.
                LeftToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();
                BindingContext = _vm;
            }
            catch (Exception ex)
            {
                LogException(ex, "recover password", "constructor");
                ShowToast();
            }
        }

        /// <summary>
        /// Pre-fills Email; a null or empty argument leaves the view model's own value untouched.
        /// </summary>
        public RecoverPassword(string email)
        {
            try
            {
                InitializeComponent();

                _vm = new RecoverPasswordViewModel
                {
                    ShowValidationErrorsCommand = new RelayCommand(ShowValidationErrors),
                    RecoverPasswordCommand = new RelayCommand(RecoverPassword_Clicked)
                };

                if (!string.IsNullOrEmpty(email))
                {
                    _vm.Email = email;
                }

                LeftToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();
                BindingContext = _vm;
            }
            catch (Exception ex)
            {
                LogException(ex, "recover password", "constructor");
                ShowToast();
            }
        }


        protected override async void OnAppearing()
        {
            try
            {
                // Guards against adding a second Cancel item each time the page reappears. iOS
                // gets it on the left side; other platforms use the standard toolbar, and only if
                // that is still empty.
                if (LeftToolbarItems.Count == 0)
                {
                    // The command pops the modal stack, so Cancel closes this page only when it
                    // was pushed modally.
                    var closeToolbarItem = new ToolbarItem
                    {
                        Text = "Cancel",
                        Priority = 1,
                        Order = ToolbarItemOrder.Primary,
                        Command = new Command((o) => { Navigation.PopModalAsync(); })
                    };

                    if (Device.RuntimePlatform == Device.iOS)
                        LeftToolbarItems.Add(closeToolbarItem);
                    else if (ToolbarItems.Count == 0)
                        ToolbarItems.Add(closeToolbarItem);
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "recover password", "OnAppearing event");
            }
        }

        private async void RecoverPassword_Clicked()
        {
            try
            {
                ShowLoader();

                var request = new ForgotPasswordModel { Email = _vm.Email };

                // The request carries only the email; authorization comes from the token held in
                // Settings.
                var response = await _vm.RecoverPassword(Settings.Token, request);

                HideLoader();

                // Anything other than true falls to the error branches, which prefer
                // error_description and fall back to Message.
                if (response.IsSuccess is true)
                {
                    await DisplayAlert(Settings.CompanyName, response.Message, "Continue");

                    // Replacing MainPage, rather than pushing, makes ResetPassword the new root,
                    // so back navigation cannot return here.
                    Application.Current.MainPage = new CustomNavigationPage(new ResetPassword(_vm.Email));
                }
                else if (!string.IsNullOrEmpty(response.error_description))
                {
                    await DisplayAlert(Settings.CompanyName, response.error_description, "Ok");
                }
                else
                {
                    await DisplayAlert(Settings.CompanyName, response.Message, "Ok");
                }
            }
            catch (ApiException ex)
            {
                HideLoader();

                // Content is the error response body from the server, parsed into the shared Error
                // model; a body that is empty or not JSON gives the generic message.
                var apiError = Error.Parse(ex.Content);

                // Model errors are used only when the array exists and its first entry is
                // non-null; otherwise the description or a generic text is shown.
                if (apiError?.modelErrors != null && apiError.modelErrors.FirstOrDefault() != null)
                {
                    var message = Format(apiError.modelErrors);

                    await DisplayAlert(Settings.DisplayAlertTitle, message, "Continue");
                }
                else
                {
                    await DisplayAlert(Settings.DisplayAlertTitle, apiError?.error_description ?? "An error has occured.Please try again later.", "Continue");
                }
            }
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "add condition", "add condition button event");
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Unlike a successful request, this pushes ResetPassword onto the current stack,
            // keeping this page beneath it.
            await Navigation.PushAsync(new ResetPassword(_vm.Email), true);
        }

        private void ShowValidationErrors()
        {
            ValidationErrorCollection errorCollection = _vm.ValidationErrors;

            // Matches on the error target's string form; only the first Email error is shown, and
            // a missing one hides the text.
            if (errorCollection.Where(x => x.Target.ToString() == "Email").FirstOrDefault() != null)
            {
                _vm.EmailValidationText = errorCollection
                                            .Where(x => x.Target.ToString() == "Email")
                                            .FirstOrDefault()
                                            .ErrorText;

                _vm.IsEmailValidationTextVisible = true;
            }
            else
            {
                _vm.IsEmailValidationTextVisible = false;
            }
        }

        /// <summary>
        /// Joins distinct error values. A single value is returned unchanged; several become
        /// numbered lines, e.g. Required, Invalid, Required gives "1. Required" and "2. Invalid".
        /// </summary>
        private string Format(Modelerror[] modelErrors)
        {
            var errors = modelErrors.Select(e => e.Value).Distinct().ToArray();

            if (errors.Length == 1)
                return errors[0];

            var builder = new StringBuilder();

            // Counting from 1 yields 1-based numbers while errors[i - 1] still indexes from zero.
            for (int i = 1; i < errors.Length + 1; i++)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0}. {1}", i, errors[i - 1]);
                builder.AppendLine();
            }

            // Trim drops the newline left after the last line.
            return builder.ToString().Trim();
        }
    }
}
