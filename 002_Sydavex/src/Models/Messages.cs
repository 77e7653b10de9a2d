using System;
using System.Collections.Generic;

namespace Sydavex.Models
{
    /// <summary>
    /// One page of inbox, sent or archived messages; TotalNumberOfRecords counts all pages.
    /// </summary>
    public class MessagesModel
    {
        public List<Message> Results { get; set; }
        public int TotalNumberOfRecords { get; set; }
    }

    public class Message
    {
        public long MessageId { get; set; }

        /// <summary>
        /// Null counts as unread.
        /// </summary>
        public bool? ReadFlag { get; set; }

        public string SourceName { get; set; }

        public string RecipientNames { get; set; }

        public string Subject { get; set; }

        public string MessageContent { get; set; }

        public DateTime SentDate { get; set; }

        public bool Read { get { return ReadFlag ?? false; } }
    }

    /// <summary>
    /// A conversation; Notifications only checks that one came back, MessageView shows it.
    /// </summary>
    public class MessageByIdModel
    {
        public string Subject { get; set; }

        /// <summary>
        /// The other side of the conversation, to whom a reply goes.
        /// </summary>
        public string ReplyToUserId { get; set; }

        public string ReplyToName { get; set; }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public List<Message> Messages { get; set; }
    }

    public class SendMessage
    {
        public string ToUserId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// 0 for a new message.
        /// </summary>
        public long ReplyMessageId { get; set; }
    }

    public class UnreadMessageCount
    {
        /// <summary>
        /// A string, as it is passed on in a message to the badge.
        /// </summary>
        public string UnreadMessages { get; set; }
    }
}
