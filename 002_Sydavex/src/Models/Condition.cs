/*
 * Models health conditions in several shapes: the record as read, a status lookup entry, and the
 * payloads for adding and updating a condition. AddConditionRequestModel adds nothing to the
 * shared base, while the update payload also carries the id of the condition to change.
 * CustomDataColumn is the id-plus-flag pair that the record models in this namespace serialize to
 * JSON for their DataColumn text.
 */
using System;

namespace Sydavex.Models
{
    public class Condition
    {
        public string Comments { get; set; }

        public string ConditionDetails { get; set; }

        public string ConditionName { get; set; }

        public string ConditionStatus { get; set; }

        public Nullable<byte> ConditionStatusId { get; set; }

        public long EhrConditionId { get; set; }

        public long? EhrId { get; set; }

        public string EhrTypeName { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public string LastTreatment { get; set; }

        public Guid? PersonId { get; set; }

        public DateTimeOffset? StartDate { get; set; }


        public bool? UserInd { get; set; }

        /// <summary>
        /// Gives "Source: " plus EhrTypeName, or "Source: --" when the name is null or empty.
        /// </summary>
        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string ConditionNameText { get { return !string.IsNullOrEmpty(ConditionName) ? ConditionName : "--"; } }

    }
    
    public class ConditionStatus
    {
        public byte Id { get; set; }

        public string ConditionStatusName { get; set; }

        public string ConditionStatusShortName { get; set; }

        public string ConditionStatusFullName { get; set; }
    }

    public class BaseConditionRequestModel
    {
        public int EhrId { get; set; }

        public Guid PersonId { get; set; }

        public string Comments { get; set; }

        public string ConditionDetails { get; set; }

        public string ConditionName { get; set; }

        public Nullable<byte> ConditionStatusId { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public string LastTreatment { get; set; }

        public DateTimeOffset? StartDate { get; set; }
    }

    public class AddConditionRequestModel : BaseConditionRequestModel{ }

    public class UpdateConditionRequestModel : BaseConditionRequestModel
    {
        /// <summary>
        /// Identifies the existing condition to change; every other field comes from the shared
        /// base.
        /// </summary>
        public long ConditionId { get; set; }
    }

    public class CustomDataColumn
    {
        public long Id { get; set; }

        /// <summary>
        /// A plain bool, so the DataColumn getters in this namespace store a null UserInd here as
        /// false.
        /// </summary>
        public bool UserInd { get; set; }        
    }
}
