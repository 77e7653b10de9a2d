using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Sydavex.Models
{
    /// <summary>
    /// One page of notifications; TotalNumberOfRecords counts all pages.
    /// </summary>
    public class NotificationResponse
    {
        public List<Notification> Results { get; set; }
        public int TotalNumberOfRecords { get; set; }
    }

    public class Notification
    {
        public long NotificationId { get; set; }

        /// <summary>
        /// Null counts as unread.
        /// </summary>
        public bool? ReadFlag { get; set; }

        /// <summary>
        /// JSON of a NotificationDetail naming the linked item.
        /// </summary>
        public string DataColumn { get; set; }

        public string NotificationData { get; set; }

        public DateTimeOffset? CreatedAt { get; set; }

        /// <summary>
        /// Not sent by the server; the app fills it from CreatedAt.
        /// </summary>
        public string CreatedAtText { get; set; }

        /// <summary>
        /// The notification text.
        /// </summary>
        public string Notification1 { get; set; }

        /// <summary>
        /// Drives the New indicator, so it is true while the notification is still unread.
        /// </summary>
        public bool IsRead { get { return !(ReadFlag ?? false); } }

        /// <summary>
        /// Unread text is dark, read text is grey.
        /// </summary>
        public Color ReadFlagColor { get { return (ReadFlag ?? false) ? Color.Gray : Color.Black; } }
    }

    /// <summary>
    /// Payload of a push and of Notification.DataColumn; every field may be absent. For a call
    /// (type 9 or 10) the callee fields name the user who called.
    /// </summary>
    public class NotificationDetail
    {
        public int? notificationTypeId { get; set; }
        public string calleeUsername { get; set; }
        public string calleeUserFullName { get; set; }
        public string message { get; set; }
        public long? EhrLabId { get; set; }
        public long? EhrId { get; set; }
        public long? EhrFileId { get; set; }
        public long? MessageId { get; set; }
    }

    public class UnReadNotificationCountModel
    {
        public int UnReadNotifications { get; set; }
    }

    /// <summary>
    /// Same answer as UnReadNotificationCountModel.
    /// </summary>
    public class UnreadNotificationCount
    {
        public int UnreadNotifications { get; set; }
    }
}
