/*
 * Builds the fixed list of nine health profile sections that the menu page binds to, and raises
 * PropertyChanged when that list is replaced. Items starts as an empty collection, so a bound list
 * shows nothing until BindItems runs. BindItems then swaps in a whole new collection instead of
 * adding to the old one, so one property change updates the view.
 */
using Sydavex.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for a patient's health profile menu: one row per section, MenuId 0 to 8.
    /// </summary>
    public class HealthProfileViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty rather than null, so a binding made before BindItems has a collection to
        /// read.
        /// </summary>
        private ObservableCollection<ListItem> _items = new ObservableCollection<ListItem>();

        public ObservableCollection<ListItem> Items
        {
            get { return this._items; }
            set
            {
                // The setter replaces the whole collection, so a view listening to the old
                // instance's own change events learns of the new one only through the notification
                // below.
                this._items = value;
                OnPropertyChanged("Items");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter here passes the property name explicitly, so CallerMemberName only supplies
        /// a default for callers that omit it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The MenuIds are the cases of the page's tap handler, so each id must keep its section.
        /// </summary>
        public void BindItems()
        {
            // Each call builds a fresh collection, so calling BindItems twice still leaves nine
            // rows, not eighteen.
            this.Items = new ObservableCollection<ListItem>
                {
                    new ListItem { MenuId = 0, MenuText = "Allergies", Icon = "allergies_icon.png", Description = "Allergies and reactions" },
                    new ListItem { MenuId = 1, MenuText = "Conditions", Icon = "conditions_icon.png", Description = "Current and past conditions" },
                    new ListItem { MenuId = 2, MenuText = "History", Icon = "family_history_icon.png", Description = "Family health history" },
                    new ListItem { MenuId = 3, MenuText = "Files", Icon = "files_icon.png", Description = "Documents and images" },
                    new ListItem { MenuId = 4, MenuText = "Immunizations", Icon = "immunizations_icon.png", Description = "Vaccines received" },
                    new ListItem { MenuId = 5, MenuText = "Measurements", Icon = "biometrics_icon.png", Description = "Weight, blood pressure and other vital signs" },
                    new ListItem { MenuId = 6, MenuText = "Medications", Icon = "medications_icon.png", Description = "Medicines taken" },
                    new ListItem { MenuId = 7, MenuText = "Procedures", Icon = "procedures_icon.png", Description = "Surgeries and procedures" },
                    new ListItem { MenuId = 8, MenuText = "Results", Icon = "results_icon.png", Description = "Test results" }
                };
        }
    }
}
