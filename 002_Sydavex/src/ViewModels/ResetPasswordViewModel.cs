/*
 * Takes a reset code and a new password typed twice, and checks them with rules registered once in
 * the constructor. When they pass, it runs a command assigned by the owner of this view model.
 * ResetPasswordByCode only forwards the token and request to the app's API client and returns its
 * task without awaiting it. The per-field text and visibility properties raise change
 * notifications through Set. Email is a plain auto-property, so it does not.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MvvmValidation;
using Sydavex.Models;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the reset-password-by-code screen. ValidateCommand fills ValidationErrors,
    /// runs ShowValidationErrorsCommand and, when every field is valid, ResetPasswordCommand.
    /// </summary>
    public class ResetPasswordViewModel : ViewModelBase
    {
        private readonly ValidationHelper _validator = new ValidationHelper();
        private string _code;
        private string _newPassword;
        private string _confirmNewPassword;
        private string _codeValidationText;
        private bool _isCodeValidationTextVisible;
        private string _newPasswordValidationText;
        private bool _isNewPasswordValidationTextVisible;
        private string _confirmPasswordValidationText;
        private bool _isConfirmPasswordValidationText;

        public RelayCommand ShowValidationErrorsCommand { get; set; }
        public RelayCommand ResetPasswordCommand { get; set; }
        public RelayCommand ValidateCommand { get; }
        public ValidationErrorCollection ValidationErrors { get; private set; }
        public string Email { get; set; }

        public ResetPasswordViewModel()
        {
            // The code is only checked for being non-blank; no length or digit rule applies.
            _validator.AddRule(nameof(Code), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(Code), "Please enter the code"));
            _validator.AddRule(nameof(NewPassword), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(NewPassword), "Please enter new password"));
            _validator.AddRule(nameof(ConfirmNewPassword), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(ConfirmNewPassword), "Please confirm new password"));
            // The mismatch check is skipped while the confirmation is blank, so "   " shows only
            // "Please confirm new password". The comparison is exact and untrimmed: "abc" against
            // "abc " fails.
            _validator.AddRule(nameof(ConfirmNewPassword), () => RuleResult.Assert(string.IsNullOrWhiteSpace(ConfirmNewPassword) || ConfirmNewPassword == NewPassword, "Passwords do not match"));

            ValidateCommand = new RelayCommand(Validate);
        }

        public string Code { get => _code; set => Set(ref _code, value); }
        public string NewPassword { get => _newPassword; set => Set(ref _newPassword, value); }
        public string ConfirmNewPassword { get => _confirmNewPassword; set => Set(ref _confirmNewPassword, value); }
        public string CodeValidationText { get => _codeValidationText; set => Set(ref _codeValidationText, value); }
        public bool IsCodeValidationTextVisible { get => _isCodeValidationTextVisible; set => Set(ref _isCodeValidationTextVisible, value); }
        public string NewPasswordValidationText { get => _newPasswordValidationText; set => Set(ref _newPasswordValidationText, value); }
        public bool IsNewPasswordValidationTextVisible { get => _isNewPasswordValidationTextVisible; set => Set(ref _isNewPasswordValidationTextVisible, value); }
        public string ConfirmPasswordValidationText { get => _confirmPasswordValidationText; set => Set(ref _confirmPasswordValidationText, value); }
        public bool IsConfirmPasswordValidationText { get => _isConfirmPasswordValidationText; set => Set(ref _isConfirmPasswordValidationText, value); }

        public Task<ForgotPasswordResponse> ResetPasswordByCode(string token, ResetPasswordByCodeRequestModel model)
        {
            return App.SydavexApi.ResetPasswordByCode(token, model);
        }

        private void Validate()
        {
            var result = _validator.ValidateAll();
            // ValidationErrors is replaced before the show command runs, so anything that command
            // reads comes from this run.
            ValidationErrors = result.ErrorList;
            ShowValidationErrorsCommand?.Execute(null);

            if (result.IsValid)
            {
                // Runs only when no rule failed. If the command was never assigned, a valid form
                // does nothing.
                ResetPasswordCommand?.Execute(null);
            }
        }
    }
}
