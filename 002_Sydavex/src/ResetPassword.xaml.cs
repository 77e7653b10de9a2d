/*
 * Runs a code-based password reset page. The constructor builds a view model wired to two commands
 * and makes it the binding context. The reset command sends the entered code and both passwords
 * with the stored token, then shows the server's reply. API failures are parsed, and their model
 * errors are numbered into one message by Format. ShowValidationErrors copies the view model's
 * per-field errors into label texts and visibility flags. The toolbar handler goes back to the
 * recover-password flow with the same email.
 */
using GalaSoft.MvvmLight.Command;
using Sydavex.Models;
using Sydavex.ViewModels;
using Sydavex.services;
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
    public partial class ResetPassword : BasePage
    {
        /// <summary>
        /// Assigned only in the constructor; every handler below reads the code, passwords and
        /// email from it.
        /// </summary>
        private ResetPasswordViewModel _vm;
              
        public ResetPassword(string email)
        {
            try
            {
                this.InitializeComponent();

                // Email is kept on the view model so the toolbar handler can pass it back to
                // RecoverPassword.
                _vm = new ResetPasswordViewModel
                {
                    ShowValidationErrorsCommand = new RelayCommand(ShowValidationErrors),
                    ResetPasswordCommand = new RelayCommand(ResetPassword_Clicked),
                    Email = email
                };

                BindingContext = _vm;            
            }
            catch (Exception ex)
            {
                // If InitializeComponent or the view model setup throws, the error is logged, a
                // toast is shown and _vm may be left unset.
                LogException(ex, "reset password", "constructor");
                ShowToast();
            }
           
        }
                       
        async void ResetPassword_Clicked()
        {
            try
            {
                // The loader stays up across the awaited request and is hidden before any alert,
                // on the success path and in both catch blocks.
                ShowLoader();

                ResetPasswordByCodeRequestModel req = new ResetPasswordByCodeRequestModel
                {
                    Code = _vm.Code,
                    Password = _vm.NewPassword,
                    ConfirmPassword = _vm.ConfirmNewPassword
                };

                ForgotPasswordResponse response = await _vm.ResetPasswordByCode(Settings.Token, req);

                HideLoader();

                // Message is shown when present; a null Message falls back to error_description.
                await DisplayAlert(Settings.CompanyName, response.Message ?? response.error_description, "Ok");
                // Only a reset the server reports as done leaves this page. Replacing MainPage
                // drops the whole navigation stack, so the user cannot go back to this page.
                if (response.IsSuccess is true)
                    Application.Current.MainPage = new LoginScreen();
                return;
            }                  
            catch (ApiException apiEx)
            {
                HideLoader();                

                // apiEx.Content is the raw response body; the null checks below also cover
                // Error.Parse yielding nothing.
                var errors = Error.Parse(apiEx.Content);

                // Model errors are joined by Format; a body without them shows its
                // error_description, or the generic message.
                if(errors != null && errors.modelErrors != null && errors.modelErrors.FirstOrDefault() != null)
                {
                    var errormsg = Format(errors.modelErrors);
                    await DisplayAlert(Settings.DisplayAlertTitle, errormsg, "Continue");
                    return;
                }
                await DisplayAlert(Settings.DisplayAlertTitle, errors?.error_description ?? "An error has occured.Please try again later.", "Continue");
            }                            
            catch (Exception ex)
            {
                HideLoader();
                await HandleAsyncException(ex, "reset password", "reset password button event");               
            }
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Replacing MainPage discards the current stack and starts a new navigation page
            // rooted at RecoverPassword.
            Application.Current.MainPage = new CustomNavigationPage(new RecoverPassword(_vm.Email));
        }

        void ShowValidationErrors()
        {
            var errors = _vm.ValidationErrors;

            // Each field takes the first error whose Target text matches its name; when none
            // matches, the label is hidden, so an error the user has fixed is cleared.
            var code = errors.Where(x => x.Target.ToString() == "Code").FirstOrDefault();

            if (code != null)
            {
                _vm.CodeValidationText = errors.Where(x => x.Target.ToString() == "Code").FirstOrDefault().ErrorText;
                _vm.IsCodeValidationTextVisible = true;              
            }
            else
            {
                _vm.IsCodeValidationTextVisible = false;
            }

            var confPwd = errors.Where(x => x.Target.ToString() == "ConfirmNewPassword").FirstOrDefault();
            
            if (confPwd != null)
            {
                _vm.ConfirmPasswordValidationText = errors.Where(x => x.Target.ToString() == "ConfirmNewPassword").FirstOrDefault().ErrorText;
                _vm.IsConfirmPasswordValidationText = true;
            }
            else
            {
                _vm.IsConfirmPasswordValidationText = false;
            }

            var newPwd = errors.Where(x => x.Target.ToString() == "NewPassword").FirstOrDefault();
            
            if (newPwd != null)
            {
                _vm.NewPasswordValidationText = errors.Where(x => x.Target.ToString() == "NewPassword").FirstOrDefault().ErrorText;
                _vm.IsNewPasswordValidationTextVisible = true;              
            }
            else
            {
                _vm.IsNewPasswordValidationTextVisible = false;
            }

        }

        string Format(Modelerror[] modelErrors)
        {
            // Duplicate messages are dropped first, so two identical model errors "A","A" are
            // shown as the single bare text "A" with no number.
            var errors = modelErrors.Select(e => e.Value).Distinct().ToArray();

            if (errors.Length == 1)
                return errors[0];              

            var sb = new StringBuilder();

            // The counter is 1-based for display and indexes with i-1; for "A","B" it builds "1.
            // A", newline, "2. B", newline.
            for (int i = 1; i <= errors.Length ; i ++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}. {1}", i, errors[i-1]);
                sb.AppendLine();
            }

            // Trim removes the trailing line break that the last AppendLine adds.
            return sb.ToString().Trim();
        }
    }
}
