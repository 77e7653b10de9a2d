/*
 * Checks a single e-mail field and, only when it passes, runs a command assigned from outside. The
 * API call is a plain pass-through. The rules are closures registered once in the constructor, so
 * each ValidateAll reads Email as it is at that moment. Both rules target Email, and the format
 * rule passes on a blank value, so a blank field gives only the required message.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MvvmValidation;
using Sydavex.Models;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the forgot-password screen. ValidateCommand fills ValidationErrors, runs
    /// ShowValidationErrorsCommand and, when the e-mail is valid, RecoverPasswordCommand.
    /// </summary>
    public class RecoverPasswordViewModel : ViewModelBase
    {
        private readonly ValidationHelper _validator = new ValidationHelper();
        private string _email;
        private string _emailValidationText;
        private bool _isEmailValidationTextVisible;

        public RelayCommand ShowValidationErrorsCommand { get; set; }
        public RelayCommand RecoverPasswordCommand { get; set; }
        public RelayCommand ValidateCommand { get; }
        public ValidationErrorCollection ValidationErrors { get; private set; }

        public RecoverPasswordViewModel()
        {
            _validator.AddRule(nameof(Email), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(Email), "Please enter email"));
            // Blank input passes here so that the rule above reports it just once; this also means
            // IsEmail never receives null from this rule.
            _validator.AddRule(nameof(Email), () => RuleResult.Assert(string.IsNullOrWhiteSpace(Email) || IsEmail(Email), "Please enter a valid email"));

            ValidateCommand = new RelayCommand(Validate);
        }

        public string Email { get => _email; set => Set(ref _email, value); }
        public string EmailValidationText { get => _emailValidationText; set => Set(ref _emailValidationText, value); }
        public bool IsEmailValidationTextVisible { get => _isEmailValidationTextVisible; set => Set(ref _isEmailValidationTextVisible, value); }

        public Task<ForgotPasswordResponse> RecoverPassword(string token, ForgotPasswordModel model)
        {
            return App.SydavexApi.ForgotPassword(token, model);
        }

        internal static bool IsEmail(string value)
        {
            return Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        private void Validate()
        {
            var result = _validator.ValidateAll();
            ValidationErrors = result.ErrorList;
            ShowValidationErrorsCommand?.Execute(null);

            if (result.IsValid)
            {
                RecoverPasswordCommand?.Execute(null);
            }
        }
    }
}
