/*
 * Provides one view model for each health-profile detail page, all built on a generic base that
 * holds the fetched record in Detail and raises a change when it is replaced. Each subclass adds
 * an id property and a method that awaits the matching App.SydavexApi call with the given token
 * and id, then stores the result in Detail. API errors are not caught here and reach the calling
 * page. Detail keeps its previous value when a call fails.
 */
using Sydavex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sydavex.ViewModels.HealthProfile
{
    /// <summary>
    /// Shape shared by the nine health-profile detail pages: the record shown and the reload
    /// flags the pages keep.
    /// </summary>
    public class HealthProfileDetailViewModel<T> : INotifyPropertyChanged
    {
        private T _detail;

        /// <summary>
        /// Only stored here; the pages set and read these flags to decide whether to fetch again.
        /// </summary>
        public bool HasScreenLoaded { get; set; }

        public bool IsRedirectingBack { get; set; }

        /// <summary>
        /// Replacing the record raises a single change named Detail, so bindings to paths under it
        /// read the new object.
        /// </summary>
        public T Detail
        {
            get { return _detail; }
            set
            {
                _detail = value;
                OnPropertyChanged("Detail");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// AllergyId is only stored. GetAllergyById uses its id argument, not the property, and every
    /// subclass below works the same way.
    /// </summary>
    public class AllergyDetailViewModel : HealthProfileDetailViewModel<Allergy>
    {
        public long AllergyId { get; set; }

        public async Task GetAllergyById(string token, long id) { Detail = await App.SydavexApi.GetAllergyById(token, id); }
    }

    public class ConditionDetailViewModel : HealthProfileDetailViewModel<Condition>
    {
        public long ConditionId { get; set; }

        public async Task GetConditionById(string token, long id) { Detail = await App.SydavexApi.GetConditionById(token, id); }
    }

    public class FileDetailViewModel : HealthProfileDetailViewModel<EhrFile>
    {
        public long FileId { get; set; }

        /// <summary>
        /// Android downloads the file to open it in another app; iOS shows it in ImageFileView.
        /// </summary>
        public bool IsAndroidDevice { get { return Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android; } }

        /// <summary>
        /// Both flags are worked out from Device.RuntimePlatform on each read, and they are never
        /// both true.
        /// </summary>
        public bool IsiOSDevice { get { return Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS; } }

        public async Task GetFileById(string token, long id) { Detail = await App.SydavexApi.GetFileById(token, id); }
    }

    public class HistoryDetailViewModel : HealthProfileDetailViewModel<History>
    {
        public long HistoryId { get; set; }

        public async Task GetHistoryById(string token, long id) { Detail = await App.SydavexApi.GetHistoryById(token, id); }
    }

    public class ImmunizationDetailViewModel : HealthProfileDetailViewModel<Immunization>
    {
        public long ImmunizationId { get; set; }

        public async Task GetImmunizationById(string token, long id) { Detail = await App.SydavexApi.GetImmunizationById(token, id); }
    }

    public class MeasurementDetailViewModel : HealthProfileDetailViewModel<Measurement>
    {
        /// <summary>
        /// The id property here is named VitalSignId rather than after the class.
        /// GetMeasurementById still takes its id as an argument.
        /// </summary>
        public long VitalSignId { get; set; }

        public async Task GetMeasurementById(string token, long id) { Detail = await App.SydavexApi.GetMeasurementById(token, id); }
    }

    public class MedicationDetailViewModel : HealthProfileDetailViewModel<Medication>
    {
        public long MedicationId { get; set; }

        public async Task GetMedicationById(string token, long id) { Detail = await App.SydavexApi.GetMedicationById(token, id); }
    }

    public class ProcedureDetailViewModel : HealthProfileDetailViewModel<Procedure>
    {
        public long ProcedureId { get; set; }

        public async Task GetProcedureById(string token, long id) { Detail = await App.SydavexApi.GetProcedureById(token, id); }
    }

    public class ResultDetailViewModel : HealthProfileDetailViewModel<Result>
    {
        public long ResultId { get; set; }

        public async Task GetResultById(string token, long id) { Detail = await App.SydavexApi.GetResultById(token, id); }
    }
}
