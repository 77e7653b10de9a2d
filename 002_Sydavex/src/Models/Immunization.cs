/*
 * Models an immunization in three shapes: as read, and as the payloads to add or update one, where
 * the update payload adds the id of the entry to change. The record formats its date and source
 * for display. It also exposes DataColumn, a JSON string of its id and user flag.
 */
using Newtonsoft.Json;
using System;

namespace Sydavex.Models
{
    public class Immunization
    {
        public long? EhrId { get; set; }

        public long EhrImmunizationId { get; set; }

        public string EhrTypeName { get; set; }

        public string ImmunizationName { get; set; }

        public DateTime? StartDate { get; set; }

        public bool? UserInd { get; set; }

        public string Comments { get; set; }

        public Guid? PersonId { get; set; }

        /// <summary>
        /// Formats StartDate as month/day/year, or gives "--" when it has no value.
        /// </summary>
        public string DateText { get { if (!this.StartDate.HasValue) return "--";  return this.StartDate.Value.ToString("MM/dd/yyyy"); } }

        /// <summary>
        /// Unlike the other SourceText getters in this namespace, this one returns the bare source
        /// name with no "Source: " prefix.
        /// </summary>
        public string SourceText { get { return !string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"; } }

        public string ImmunizationNameText { get { return !string.IsNullOrEmpty(ImmunizationName) ? ImmunizationName : "--"; } }

        /// <summary>
        /// Serializes a CustomDataColumn, so an entry with id 7 and a null UserInd gives
        /// {"Id":7,"UserInd":false}.
        /// </summary>
        public string DataColumn
        {
            get
            {
                var dataColumn = new CustomDataColumn();
                dataColumn.Id = this.EhrImmunizationId;
                dataColumn.UserInd = this.UserInd != null && this.UserInd.Value;
                return JsonConvert.SerializeObject(dataColumn);
            }
        }
    }

    public class BaseImmunizationRequestModel
    {
        public long? EhrId { get; set; }

        public Guid PersonId { get; set; }

        public string Comments { get; set; }

        public string ImmunizationName { get; set; }

        public DateTimeOffset? StartDate { get; set; }
    }

    public class AddImmunizationRequestModel : BaseImmunizationRequestModel { }

    public class UpdateImmunizationRequestModel : BaseImmunizationRequestModel
    {
        public long ImmunizationId { get; set; }
    }
}
