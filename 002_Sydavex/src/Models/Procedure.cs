/*
 * Models a procedure as read, with display helpers and a DataColumn JSON string of its id and user
 * flag. It also models the payload used to save a procedure, which has the same editable fields.
 */
using Newtonsoft.Json;
using System;

namespace Sydavex.Models
{
    public class Procedure
    {
        public string PerformingClinician { get; set; }

        public string ProcedureLocation { get; set; }

        public string ProcedureType { get; set; }

        public long? EhrId { get; set; }

        public long? EhrProcedureId { get; set; }

        public string Comments { get; set; }

       public string EhrTypeName { get; set; }

        public DateTimeOffset? ProcedureDate { get; set; }

        public string ProcedureName { get; set; }

        public Guid? PersonId { get; set; }

        public bool? UserInd { get; set; }

        /// <summary>
        /// Formats ProcedureDate as month/day/year; a missing date gives an empty string rather
        /// than "--".
        /// </summary>
        public string DateText { get { if (!this.ProcedureDate.HasValue) return string.Empty; return this.ProcedureDate.Value.ToString("MM/dd/yyyy"); } }

        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string ProcedureNameText { get { return !string.IsNullOrEmpty(ProcedureName) ? ProcedureName : "--"; } }

        /// <summary>
        /// Writes 0 for a missing EhrProcedureId and false for a null or false UserInd, giving
        /// {"Id":0,"UserInd":false}.
        /// </summary>
        public string DataColumn
        {
            get
            {
                var dataColumn = new CustomDataColumn();
                dataColumn.Id = this.EhrProcedureId.HasValue ? this.EhrProcedureId.Value : 0;
                dataColumn.UserInd = this.UserInd != null && this.UserInd.Value;
                return JsonConvert.SerializeObject(dataColumn);
            }
        }
    }

    public class ProcedureRequestModel
    {
        public long? EhrId { get; set; }

        public Guid PersonId { get; set; }

        public string Comments { get; set; }

        public string PerformingClinician { get; set; }

        public DateTimeOffset? ProcedureDate { get; set; }

        public string ProcedureLocation { get; set; }

        public string ProcedureName { get; set; }

        public string ProcedureType { get; set; }
    }
}
