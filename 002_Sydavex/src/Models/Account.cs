using System.Collections.Generic;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// Error fields that account answers may carry next to their own result.
    /// </summary>
    public class ErrorResponseViewModel
    {
        public string error_description { get; set; }
    }
}

namespace Sydavex.Models
{
    public class ResetPasswordByCodeRequestModel
    {
        public string Code { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }

    public class SubscribeDeviceToken
    {
        public string DeviceToken { get; set; }
        public bool IsAccepted { get; set; }
        /// <summary>
        /// One of the DeviceType codes.
        /// </summary>
        public short DeviceTypeId { get; set; }
    }

    /// <summary>
    /// Provider profile; the app never calls GetProfile, so no field is read.
    /// </summary>
    public class ProfileDetail
    {
    }

    #region Sign up
    public class RegisterModel
    {
        public string ProviderName { get; set; }
        public int SpecialtyTypeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int VerificationTypeId { get; set; }
        public string VerificationValue { get; set; }
        public RegisterAddress Address { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string NPI { get; set; }
    }

    public class RegisterAddress
    {
        public string City { get; set; }
        /// <summary>
        /// The state code, as in States.StateCode.
        /// </summary>
        public string State { get; set; }
        public string StreetAddress1 { get; set; }
        public string Zip { get; set; }
    }

    public class RegisterResponseModel
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The three sign-up pick lists in one answer.
    /// </summary>
    public class MasterDataModel
    {
        public List<States> States { get; set; }
        public List<VerificationType> VerificationTypes { get; set; }
        public List<SpecialityTypes> SpecialtyTypes { get; set; }
    }

    public class SpecialityTypes
    {
        public int SpecialtyId { get; set; }
        public string SpecialtyName { get; set; }
    }

    public class States
    {
        public string StateCode { get; set; }
        public string StateName { get; set; }
    }

    public class VerificationType
    {
        public int VerificationTypeId { get; set; }
        public string VerificationTypeName { get; set; }
    }
    #endregion
}
