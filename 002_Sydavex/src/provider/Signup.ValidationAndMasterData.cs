/*
 * Fetches the sign-up form's lookup lists and shows per-field validation messages on this page's
 * labels. Each fetch method awaits one call on App.SydavexApi and, only when it returns without
 * throwing, lowers the view model's APIToRun counter by one without going below zero. It then
 * copies any non-null result into the view model's Specialty, VerificationType or States lists.
 * GetMasterData fills all three lists from one response. ShowValidationErrors reads
 * _vm.ValidationErrors, and Format joins server-side model errors into one message.
 */
using Sydavex.ViewModels;
using MvvmValidation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Sydavex.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Refit;
using Microsoft.AppCenter.Crashes;

namespace Sydavex.provider
{
    public partial class Signup
    {
        /// <summary>
        /// Shows or hides each error label by matching an error's Target, via ToString(), against a
        /// fixed property name. When a field has no matching error, its label is hidden, so a label
        /// never keeps a stale message after it has been fixed. When several errors share a target,
        /// only the first one's text is shown.
        /// </summary>
        private void ShowValidationErrors()
        {
            // The list is read once here, so every check below works on the same set of errors.
            var errors = _vm.ValidationErrors;

            // A match needs exact, case-sensitive string equality. A target written
            // "providerFullName" would find nothing and leave the label hidden.
            if (errors.Where(x => x.Target.ToString() == "ProviderFullName").FirstOrDefault() != null)
            {
                ProviderFullName.Text = errors.Where(x => x.Target.ToString() == "ProviderFullName")
                    .FirstOrDefault().ErrorText;
                ProviderFullName.IsVisible = true;
            }
            else
            {
                ProviderFullName.IsVisible = false;
            }

            if (errors.Where(x => x.Target.ToString() == "FirstName").FirstOrDefault() != null)
            {
                FirstName.Text = errors.Where(x => x.Target.ToString() == "FirstName")
                    .FirstOrDefault().ErrorText;
                FirstName.IsVisible = true;
            }
            else
            {
                FirstName.IsVisible = false;
            }

            if (errors.Where(x => x.Target.ToString() == "LastName").FirstOrDefault() != null)
            {
                LastName.Text = errors.Where(x => x.Target.ToString() == "LastName")
                    .FirstOrDefault().ErrorText;
                LastName.IsVisible = true;
            }
            else
            {
                LastName.IsVisible = false;
            }

            if (errors.Where(x => x.Target.ToString() == "Specialty").FirstOrDefault() != null)
            {
                Specialty.Text = errors.Where(x => x.Target.ToString() == "Specialty")
                    .FirstOrDefault().ErrorText;
                Specialty.IsVisible = true;
            }
            else
            {
                Specialty.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "Email").FirstOrDefault() != null)
            {
                Email.Text = errors.Where(x => x.Target.ToString() == "Email")
                    .FirstOrDefault().ErrorText;
                Email.IsVisible = true;
            }
            else
            {
                Email.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "Password").FirstOrDefault() != null)
            {
                Password.Text = errors.Where(x => x.Target.ToString() == "Password")
                    .FirstOrDefault().ErrorText;
                Password.IsVisible = true;
            }
            else
            {
                Password.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "ConfirmPassword").FirstOrDefault() != null)
            {
                ConfirmPassword.Text = errors.Where(x => x.Target.ToString() == "ConfirmPassword")
                    .FirstOrDefault().ErrorText;
                ConfirmPassword.IsVisible = true;
            }
            else
            {
                ConfirmPassword.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "StreetAddress").FirstOrDefault() != null)
            {
                StreetAddress.Text = errors.Where(x => x.Target.ToString() == "StreetAddress")
                    .FirstOrDefault().ErrorText;
                StreetAddress.IsVisible = true;
            }
            else
            {
                StreetAddress.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "City").FirstOrDefault() != null)
            {
                City.Text = errors.Where(x => x.Target.ToString() == "City")
                    .FirstOrDefault().ErrorText;
                City.IsVisible = true;
            }
            else
            {
                City.IsVisible = false;
            }
            // The error target is "States", but the text goes to the State label, so this name
            // pair must be kept in step if either one is renamed.
            if (errors.Where(x => x.Target.ToString() == "States").FirstOrDefault() != null)
            {
                State.Text = errors.Where(x => x.Target.ToString() == "States")
                    .FirstOrDefault().ErrorText;
                State.IsVisible = true;
            }
            else
            {
                State.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "Zip").FirstOrDefault() != null)
            {
                Zip.Text = errors.Where(x => x.Target.ToString() == "Zip")
                    .FirstOrDefault().ErrorText;
                Zip.IsVisible = true;
            }
            else
            {
                Zip.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "Phone").FirstOrDefault() != null)
            {
                Phone.Text = errors.Where(x => x.Target.ToString() == "Phone")
                    .FirstOrDefault().ErrorText;
                Phone.IsVisible = true;
            }
            else
            {
                Phone.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "NPI").FirstOrDefault() != null)
            {
                NPI.Text = errors.Where(x => x.Target.ToString() == "NPI")
                    .FirstOrDefault().ErrorText;
                NPI.IsVisible = true;
            }
            else
            {
                NPI.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "VerificationType").FirstOrDefault() != null)
            {
                VerificationType.Text = errors.Where(x => x.Target.ToString() == "VerificationType")
                    .FirstOrDefault().ErrorText;
                VerificationType.IsVisible = true;
            }
            else
            {
                VerificationType.IsVisible = false;
            }
            if (errors.Where(x => x.Target.ToString() == "VerificationValue").FirstOrDefault() != null)
            {
                VerificationValue.Text = errors.Where(x => x.Target.ToString() == "VerificationValue")
                    .FirstOrDefault().ErrorText;
                VerificationValue.IsVisible = true;
            }
            else
            {
                VerificationValue.IsVisible = false;
            }

        }

        /// <summary>
        /// Loads the specialty list into _vm.Specialty. A 401 response goes to HandleAPIException
        /// with the status code. Any other API status is logged under "sign up" and followed by
        /// ShowToast. Non-API exceptions go to HandleAsyncException.
        /// </summary>
        public async Task GetSpecialityTypes()
        {
            try
            {
                var result = await App.SydavexApi.GetSpecialityTypes();
                // This runs only after the await returns without throwing, so a failed call leaves
                // APIToRun as it was. The guard keeps the counter from going negative: for
                // example, with APIToRun at 0 it stays 0, and at 3 it becomes 2.
                if (_vm.APIToRun > 0)
                    _vm.APIToRun = _vm.APIToRun - 1;
                // A null result keeps whatever list the view model already holds, rather than
                // clearing it.
                if (result != null)
                    _vm.Specialty = result;
            }
            catch (ApiException exe)
            {
                // Handle 401 unauthorized
                var code = (int) exe.StatusCode;
                // The status is cast to int so it can be compared against the integer constant in
                // StatusCodes.
                switch (code)
                {
                    case StatusCodes.Status401Unauthorized:
                        HandleAPIException(code);
                        break;
                    default:
                        LogException(exe, "sign up", "GetSpecialityTypes event");
                        ShowToast();
                        break;
                }
            }
            catch (Exception ex)
            {
                // This receives everything that is not an ApiException, including failures that
                // happen before any HTTP status exists.
                await HandleAsyncException(ex, "sign up", "GetSpecialityTypes event");
            }
        }
        /// <summary>
        /// Same flow as GetSpecialityTypes, filling _vm.VerificationType instead. Note that the
        /// label passed to LogException ("event") differs from the one passed to
        /// HandleAsyncException ("call").
        /// </summary>
        public async Task GetVerificationType()
        {
            try
            {
                var result = await App.SydavexApi.GetVerificationTypes();
                if (_vm.APIToRun > 0)
                    _vm.APIToRun = _vm.APIToRun - 1;
                if (result != null)
                    _vm.VerificationType = result;
            }
            catch (ApiException exe)
            {
                // Handle 401 unauthorized
                var code = (int) exe.StatusCode;
                switch (code)
                {
                    case StatusCodes.Status401Unauthorized:
                        HandleAPIException(code);
                        break;
                    default:
                        LogException(exe, "sign up", "GetVerificationType event");
                        ShowToast();
                        break;
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "sign up", "GetVerificationType call");
            }
        }

        /// <summary>
        /// Same flow as the other fetches, filling _vm.States from the states call.
        /// </summary>
        public async Task GetStates()
        {
            try
            {
                var result = await App.SydavexApi.GetStates();
                if (_vm.APIToRun > 0)
                    _vm.APIToRun = _vm.APIToRun - 1;
                if (result != null)
                    _vm.States = result;
            }
            catch (ApiException exe)
            {
                // Handle 401 unauthorized
                var code = (int) exe.StatusCode;
                switch (code)
                {
                    case StatusCodes.Status401Unauthorized:
                        HandleAPIException(code);
                        break;
                    default:
                        LogException(exe, "sign up", "GetStates event");
                        ShowToast();
                        break;
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "sign up", "GetStates call");
            }
        }
        /// <summary>
        /// One request replaces the three separate fetches. It lowers APIToRun only once, even
        /// though it fills three lists.
        /// </summary>
        public async Task GetMasterData()
        {
            try
            {
                var result = await App.SydavexApi.GetMasterData();
                if (_vm.APIToRun > 0)
                    _vm.APIToRun = _vm.APIToRun - 1;
                if (result != null)
                {
                    // All three lists are assigned straight from the response, so a null member of
                    // result replaces the view model's list with null. This differs from the
                    // single fetches, which skip a null result.
                    _vm.States = result.States;
                    _vm.VerificationType = result.VerificationTypes;
                    _vm.Specialty = result.SpecialtyTypes;
                }
            }
            catch (ApiException exe)
            {
                // Handle 401 unauthorized
                var code = (int)exe.StatusCode;
                switch (code)
                {
                    case StatusCodes.Status401Unauthorized:
                        HandleAPIException(code);
                        break;
                    default:
                        LogException(exe, "sign up", "GetStates event");
                        ShowToast();
                        break;
                }
            }
            catch (Exception ex)
            {
                await HandleAsyncException(ex, "sign up", "GetStates call");
            }
        }


        /// <summary>
        /// Turns an array of model errors into one display string. Duplicate Value strings are
        /// removed first, then the rest are numbered one per line.
        /// </summary>
        public string Format(Modelerror[] modelErrors)
        {
            // Distinct keeps the first occurrence in order. For example, ["Email taken", "Bad
            // zip", "Email taken"] becomes ["Email taken", "Bad zip"].
            var errorList = modelErrors.Select(e => e.Value).Distinct().ToArray();
            // A single distinct message is returned with no "1." prefix.
            if (errorList.Length == 1)
                return errorList[0];

            var builder = new StringBuilder();
            // The loop counts from 1 so the printed number is the list position plus one. Tracing
            // the two-item example above gives "1. Email taken", a newline, then "2. Bad zip". An
            // empty array skips the loop, so the result is an empty string.
            for (int i = 1; i < (errorList.Length + 1); i++)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0}. {1}", i, errorList[i - 1]);
                builder.AppendLine();
            }

            // Trim removes the newline that AppendLine adds after the last item.
            return builder.ToString().Trim();
        }
    }
}
