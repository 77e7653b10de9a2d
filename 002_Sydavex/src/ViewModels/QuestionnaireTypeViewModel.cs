/*
 * Fetches one questionnaire section's questions and answers for a patient and publishes them as a
 * bound list with an empty-state flag. GetQuestionBasedOnQuestionnaireType maps the section number
 * onto one of seven API calls. It then replaces QuestionsList with a new collection in one step,
 * so the view gets a single change. The title and section-title properties notify the view for the
 * page to set, while HasScreenLoaded, IsSaveButtonVisible, BindingDataChanged and
 * SelectedQuestionnaireType raise nothing and are not read here.
 */
using Sydavex.Helpers;
using Sydavex.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model for one health questionnaire section: the patient's questions with their
    /// answers, shown as a flat list.
    /// </summary>
    public class QuestionnaireTypeViewModel : INotifyPropertyChanged
    {
        #region notifiers
        /// <summary>
        /// Starts empty rather than null, so the list binding has a collection before the first
        /// load.
        /// </summary>
        private ObservableCollection<HealthQuestion> _questionsList = new ObservableCollection<HealthQuestion>();
        private string _pageTitle;
        private string _sectionTitle;
        private bool _isSectionTitleVisible;
        private bool _noRecordFound;

        public bool HasScreenLoaded { get; set; }

        /// <summary>
        /// Raises no notification, so changing it after the view has read it does not show or hide
        /// a bound button.
        /// </summary>
        public bool IsSaveButtonVisible { get; set; }

        /// <summary>
        /// Set when the page comes back from a popup, so the answers are not fetched again.
        /// </summary>
        public bool BindingDataChanged { get; set; }

        /// <summary>
        /// The load method takes its section as a byte argument and does not read this property, so
        /// the two can differ.
        /// </summary>
        public QuestionnaireType SelectedQuestionnaireType { get; set; }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }

        public string SectionTitle
        {
            get { return _sectionTitle; }
            set
            {
                _sectionTitle = value;
                OnPropertyChanged("SectionTitle");
            }
        }

        public bool IsSectionTitleVisible
        {
            get { return _isSectionTitleVisible; }
            set
            {
                _isSectionTitleVisible = value;
                OnPropertyChanged("IsSectionTitleVisible");
            }
        }

        public bool NoRecordFound
        {
            get { return _noRecordFound; }
            set
            {
                _noRecordFound = value;
                OnPropertyChanged("NoRecordFound");
            }
        }

        public ObservableCollection<HealthQuestion> QuestionsList
        {
            get { return _questionsList; }
            set
            {
                _questionsList = value;
                OnPropertyChanged("QuestionsList");
            }
        }
        #endregion

        #region functions
        /// <summary>
        /// Loads the section's questions with the patient's answers; the list shows once any
        /// question arrives. A Refit.ApiException reaches the page, which branches on 401.
        /// </summary>
        public async Task GetQuestionBasedOnQuestionnaireType(string token, Guid personId, byte questionnaireType)
        {
            // Read once, so every branch calls the same client instance.
            var api = App.SydavexApi;
            // Stays null when the byte matches none of the seven handled values, which leads to an
            // empty list below.
            HealthQuestionnaireResponseModel response = null;
            // The cast accepts any byte, even one with no named enum member; such a value falls
            // past every case without an error.
            switch ((QuestionnaireType)questionnaireType)
            {
                // Each section has its own endpoint; all take the same token and personId and
                // return the same response type.
                case QuestionnaireType.Aboutyou:
                    response = await api.GetAboutYouQuestions(token, personId);
                    break;
                case QuestionnaireType.Conditions:
                    response = await api.GetConditionQuestions(token, personId);
                    break;
                case QuestionnaireType.ScreeningAndExams:
                    response = await api.GetScreeningExamQuestions(token, personId);
                    break;
                case QuestionnaireType.Nutrition:
                    response = await api.GetNutritionQuestions(token, personId);
                    break;
                case QuestionnaireType.TobaccoAndAlcohol:
                    response = await api.GetTobaccoQuestions(token, personId);
                    break;
                case QuestionnaireType.Exercice:
                    response = await api.GetExerciseQuestions(token, personId);
                    break;
                case QuestionnaireType.EmotionalHealth:
                    response = await api.GetEmotionalHealthQuestions(token, personId);
                    break;
            }
            // A null response or null Questions gives an empty list rather than throwing.
            // Otherwise the questions are copied into a new collection in the order the server
            // sent them. If an await above throws, this line never runs, and the previous list and
            // flag stay.
            QuestionsList = new ObservableCollection<HealthQuestion>(response?.Questions ?? new HealthQuestion[0]);
            // True only when the section returned no questions, which includes the case of an
            // unmatched type.
            NoRecordFound = QuestionsList.Count == 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
