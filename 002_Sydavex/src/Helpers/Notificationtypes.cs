/*
 * Kinds of notification numbered 1 to 10, each with a readable Description label; 0 names none.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum NotificationTypes
    {
        [Description("Request to view medical information")]
        RequestToViewMedicalInformation = 1,
        /// <summary>
        /// RequestGranted, RequestDenied and Expired share the values 2, 3 and 4 with Granted,
        /// Denied and Expired in EhrShareStatus, so casting value 3 from either enum gives the
        /// same-named member in the other.
        /// </summary>
        [Description("Request Granted")]
        RequestGranted = 2,
        [Description("Request Denied")]
        RequestDenied = 3,
        [Description("Expired")]
        Expired = 4,
        [Description("Message Received")]
        MessageReceived = 5,
        [Description("Pending lab result review")]
        PendingLabResultReview = 6,
        [Description("Ehr File share granted")]
        EhrFileShareGranted = 7,
        [Description("Ehr File share denied")]
        EhrFileShareDenied = 8,
        [Description("Telemedicine call")]
        TelemedicineCall = 9,
        [Description("Telemedicine Missed call")]
        TelemedicineMissedCall = 10
    }
}
