/*
 * Validates the provider sign-up form and, when every rule passes, runs a sign-up command assigned
 * from outside. Each rule is a closure registered once in the constructor, mostly through Required
 * and Format, so each ValidateAll reads the fields as they stand at that moment. The three picker
 * rules check the selected id or code but use the names of the list properties (Specialty, States,
 * VerificationType) as their targets. The typed fields are plain auto-properties that raise no
 * change notification; only IsBusy and the three option lists go through Set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MvvmValidation;
using Sydavex.Models;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the provider sign-up screen. ValidateCommand fills ValidationErrors (targets
    /// are the names the page's error labels are matched by), runs ShowValidationErrorsCommand
    /// and, when the form is valid, SignUpCommand.
    /// </summary>
    public class SignUpViewModel : ViewModelBase
    {
        private readonly ValidationHelper _validator = new ValidationHelper();
        private List<SpecialityTypes> _specialty;
        private List<VerificationType> _verificationType;
        private List<States> _states;
        private bool _isBusy;

        public RelayCommand ShowValidationErrorsCommand { get; set; }
        public RelayCommand SignUpCommand { get; set; }
        public RelayCommand ValidateCommand { get; }
        public ValidationErrorCollection ValidationErrors { get; private set; }

        public int APIToRun { get; set; }
        public bool HasAPIRun { get; set; }

        public string ProviderFullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string VerificationValue { get; set; }
        public string City { get; set; }
        public string StreetAddress { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string NPI { get; set; }
        public int SelectedSpecialtyTypeId { get; set; }
        public int SelectedVerificationTypeId { get; set; }
        public string SelectedStateCode { get; set; }

        public SignUpViewModel()
        {
            Required(nameof(ProviderFullName), () => ProviderFullName, "Please enter provider full name");
            Required(nameof(FirstName), () => FirstName, "Please enter first name");
            Required(nameof(LastName), () => LastName, "Please enter last name");
            // Zero is the default id, so an untouched specialty picker fails. Any positive id
            // passes without being looked up in Specialty.
            _validator.AddRule(nameof(Specialty), () => RuleResult.Assert(SelectedSpecialtyTypeId > 0, "Please select specialty"));
            Required(nameof(Email), () => Email, "Please enter email");
            // Reuses the e-mail check of RecoverPasswordViewModel, so both screens accept the same
            // addresses.
            Format(nameof(Email), () => Email, RecoverPasswordViewModel.IsEmail, "Please enter a valid email");
            Required(nameof(Password), () => Password, "Please enter password");
            Required(nameof(ConfirmPassword), () => ConfirmPassword, "Please confirm password");
            Format(nameof(ConfirmPassword), () => ConfirmPassword, v => v == Password, "Passwords do not match");
            Required(nameof(StreetAddress), () => StreetAddress, "Please enter street address");
            Required(nameof(City), () => City, "Please enter city");
            // Uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so any non-empty code counts as a
            // selection, even a single space.
            _validator.AddRule(nameof(States), () => RuleResult.Assert(!string.IsNullOrEmpty(SelectedStateCode), "Please select state"));
            Required(nameof(Zip), () => Zip, "Please enter zip");
            // Needs exactly five digits after trimming: "02134" passes, while "02134-1234" and
            // "2134" fail.
            Format(nameof(Zip), () => Zip, v => Regex.IsMatch(v, @"^\d{5}$"), "Please enter a valid zip");
            Required(nameof(Phone), () => Phone, "Please enter phone");
            // All non-digits are dropped before counting. "(555) 123-4567" leaves 5551234567,
            // which is ten digits and passes; "+1 555 123 4567" leaves eleven digits and fails.
            Format(nameof(Phone), () => Phone, v => Regex.Replace(v, @"\D", "").Length == 10, "Please enter a valid phone");
            Required(nameof(NPI), () => NPI, "Please enter NPI");
            // Needs exactly ten digits with no separators, so "123-456-7890" fails here even
            // though the phone rule would accept that shape.
            Format(nameof(NPI), () => NPI, v => Regex.IsMatch(v, @"^\d{10}$"), "Please enter a valid NPI");
            _validator.AddRule(nameof(VerificationType), () => RuleResult.Assert(SelectedVerificationTypeId > 0, "Please select verification type"));
            Required(nameof(VerificationValue), () => VerificationValue, "Please enter verification value");

            ValidateCommand = new RelayCommand(Validate);
        }

        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        public List<SpecialityTypes> Specialty { get => _specialty; set => Set(ref _specialty, value); }
        public List<VerificationType> VerificationType { get => _verificationType; set => Set(ref _verificationType, value); }
        public List<States> States { get => _states; set => Set(ref _states, value); }

        private void Required(string target, System.Func<string> value, string message)
        {
            // The getter is called on every validation, so the rule sees the field's current
            // value. A value of only whitespace counts as empty.
            _validator.AddRule(target, () => RuleResult.Assert(!string.IsNullOrWhiteSpace(value()), message));
        }

        /// <summary>
        /// Checked only once the field has a value, so an empty field shows its required message alone.
        /// </summary>
        private void Format(string target, System.Func<string> value, System.Func<string, bool> isValid, string message)
        {
            // value() is read again and trimmed before the check, so leading or trailing spaces
            // never cause a format failure on their own.
            _validator.AddRule(target, () => RuleResult.Assert(string.IsNullOrWhiteSpace(value()) || isValid(value().Trim()), message));
        }

        private void Validate()
        {
            var result = _validator.ValidateAll();
            ValidationErrors = result.ErrorList;
            ShowValidationErrorsCommand?.Execute(null);

            if (result.IsValid)
            {
                SignUpCommand?.Execute(null);
            }
        }
    }
}
