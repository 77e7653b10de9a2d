/*
 * Holds what a compose screen needs: the title, subject and body the user edits, the patients who
 * can be addressed, and the ids that set whether the message is new or a reply and who receives
 * it. Only the three edited strings raise PropertyChanged. The patient list and the ids are plain
 * properties, so changing them does not update the view.
 */
using Sydavex.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for composing a message or a reply; the page fills it and sends it as a
    /// SendMessage request.
    /// </summary>
    public class NewMessageViewModel : INotifyPropertyChanged
    {
        #region notifiers
        private string _pageTitle;

        private string _subject;

        private string _message;

        public NewMessageViewModel()
        {
        }

        /// <summary>
        /// Null until assigned; nothing in this class fills it.
        /// </summary>
        public List<AssociatedPatient> AssociatedPatientList { get; set; }

        /// <summary>
        /// 0 for a new message.
        /// </summary>
        public long ReplyMessageId { get; set; }

        /// <summary>
        /// Set from the picked patient.
        /// </summary>
        public string ToUserId { get; set; }

        public string PageTitle
        {
            get
            {
                return this._pageTitle;
            }
            set
            {
                this._pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        /// <summary>
        /// Subject and Message start as null until the page or the user sets them, so code that
        /// reads them must allow for null.
        /// </summary>
        public string Subject
        {
            get
            {
                return this._subject;
            }
            set
            {
                this._subject = value;
                OnPropertyChanged("Subject");
            }
        }

        /// <summary>
        /// The property shares its name with the Message model type in Sydavex.Models; inside this
        /// class, the name refers to this string.
        /// </summary>
        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
                OnPropertyChanged("Message");
            }
        }
        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region functions

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
