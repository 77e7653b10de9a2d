using System;
using System.Collections.Generic;
using Sydavex.Helpers;
using Sydavex.Models;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// One page of patients; TotalNumberOfRecords counts all pages.
    /// </summary>
    public class SearchPersonReponseViewModel
    {
        public List<Person> Results { get; set; }
        public int TotalNumberOfRecords { get; set; }
    }
}

namespace Sydavex.Models
{
    /// <summary>
    /// Patient list row.
    /// </summary>
    public class Person
    {
        /// <summary>
        /// Guid text.
        /// </summary>
        public string PersonId { get; set; }
        /// <summary>
        /// Null when the patient has no user account to message.
        /// </summary>
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string DobText { get; set; }
        public string GenderText { get; set; }
        /// <summary>
        /// 1 male, 2 female, anything else neutral.
        /// </summary>
        public int GenderCode { get; set; }
        public bool IsNetworkPatient { get; set; }
        /// <summary>
        /// Base64 photo, or null.
        /// </summary>
        public string ProfileImage { get; set; }

        /// <summary>
        /// Set by the app from ProfileImage or GenderCode.
        /// </summary>
        public ImageSource Image { get; set; }

        /// <summary>
        /// Half the 40-unit photo frame, so the photo shows as a circle.
        /// </summary>
        public float CornerRadius { get { return 20; } }
    }

    public class PersonDetail
    {
        /// <summary>
        /// JSON of a PersonUserDetails for this person.
        /// </summary>
        public string PersonUserId { get; set; }
        public string FullName { get; set; }
        public string FormattedDOB { get; set; }
        public string FormattedGender { get; set; }
        public int GenderCode { get; set; }
        public string ProfileImage { get; set; }
        /// <summary>
        /// The user name a video call goes to.
        /// </summary>
        public string Email { get; set; }
        public Phone Phone { get; set; }

        /// <summary>
        /// Set by the app from ProfileImage or GenderCode.
        /// </summary>
        public ImageSource Image { get; set; }
    }

    public class PersonUserDetails
    {
        public string PersonId { get; set; }
        public string UserId { get; set; }
        public string FullName { get; set; }
    }

    public class Phone
    {
        public string Phone1 { get; set; }
        public string PhoneExt { get; set; }
    }

    public class PatientProfileDetails
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime? DOB { get; set; }
        public string Gender { get; set; }
        public int GenderCode { get; set; }
        public string ProfileImage { get; set; }
        public Address Address { get; set; }
        public Phone Phone { get; set; }
    }

    /// <summary>
    /// Counts shown on the home screen.
    /// </summary>
    public class ProviderHomeSummary
    {
        public int TotalUnreadNotifications { get; set; }
        public int TotalUnreadMessages { get; set; }
        public int TotalPendingLabResults { get; set; }
    }

    #region Medical records
    /// <summary>
    /// One page of medical records shared with the provider; TotalNumberOfRecords counts all pages.
    /// </summary>
    public class SharedMedicalRecords
    {
        public List<MedicalRecord> Results { get; set; }
        public int TotalNumberOfRecords { get; set; }
    }

    /// <summary>
    /// A medical record shared with the provider, with its share state.
    /// </summary>
    public class MedicalRecord
    {
        public long EhrId { get; set; }

        public long EhrShareId { get; set; }

        /// <summary>
        /// An EhrShareStatus code.
        /// </summary>
        public int? EhrShareStatusId { get; set; }

        public bool HasAccess { get; set; }

        public string EhrName { get; set; }

        public string EhrTypeName { get; set; }

        public string EhrExpireDateText { get; set; }

        public string EhrNameText { get { return !string.IsNullOrEmpty(EhrName) ? EhrName : "--"; } }

        public string EhrTypeText { get { return !string.IsNullOrEmpty(EhrTypeName) ? EhrTypeName : "--"; } }

        /// <summary>
        /// The EhrShareStatus description, or "--" for an unknown code.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (EhrShareStatusId.HasValue && Enum.IsDefined(typeof(EhrShareStatus), EhrShareStatusId.Value))
                {
                    return EnumHelper.GetDescription((EhrShareStatus)EhrShareStatusId.Value);
                }
                return "--";
            }
        }

        public Color TextColor
        {
            get
            {
                switch (EhrShareStatusId)
                {
                    case (int)EhrShareStatus.PendingAccess:
                        return Color.Orange;
                    case (int)EhrShareStatus.Granted:
                        return Color.Green;
                    case (int)EhrShareStatus.Denied:
                        return Color.Red;
                    default:
                        return Color.Gray;
                }
            }
        }
    }
    #endregion
}
