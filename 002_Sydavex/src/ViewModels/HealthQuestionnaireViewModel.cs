/*
 * Holds the seven questionnaire sections that a menu page lists, and notifies the view when that
 * list is replaced. Unlike the health profile menu, the rows are built in the constructor, so they
 * are ready as soon as the object exists and no separate bind call is needed.
 */
using Sydavex.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for the health questionnaire menu: one row per section, MenuId 1 to 7 as the
    /// QuestionnaireType values.
    /// </summary>
    public class HealthQuestionnaireViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// No initializer, because the constructor fills it through the setter; it is not null once
        /// construction finishes.
        /// </summary>
        private ObservableCollection<ListItem> _items;

        public HealthQuestionnaireViewModel()
        {
            // Going through the property raises PropertyChanged, but no handler can be attached
            // while the constructor is still running, so that event reaches no one.
            this.Items = new ObservableCollection<ListItem>
                {
                    new ListItem { MenuId = 1, MenuText = "About You", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 2, MenuText = "Conditions", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 3, MenuText = "Screening & Exams", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 4, MenuText = "Nutrition", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 5, MenuText = "Tobacco & Alcohol", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 6, MenuText = "Exercise", Icon = "health_questionnaire_icon" },
                    new ListItem { MenuId = 7, MenuText = "Emotional Health", Icon = "health_questionnaire_icon" }
                };
        }

        /// <summary>
        /// Raises no PropertyChanged, and nothing in this class reads it, so setting it never
        /// changes the view.
        /// </summary>
        public bool HasScreenLoaded { get; set; }

        public ObservableCollection<ListItem> Items
        {
            get { return this._items; }
            set
            {
                // Replacing the collection is the only change this class announces; rows added to
                // the existing instance are reported by the collection itself.
                this._items = value;
                OnPropertyChanged("Items");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
