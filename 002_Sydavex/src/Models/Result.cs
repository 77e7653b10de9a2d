/*
 * Models a test result as read, with its atomic and text results kept as strings and display
 * helpers for date, source and name.
 */
using Newtonsoft.Json;
using System;

namespace Sydavex.Models
{
    public class Result
    {
        public string AtomicResults { get; set; }

        public long? EhrResultId { get; set; }

        public string ResultName { get; set; }

        public string TextResults { get; set; }

        public long? EhrId { get; set; }

        public string EhrTypeName { get; set; }

        public DateTime? ResultDate { get; set; }

        public Guid? PersonId { get; set; }

        public bool? UserInd { get; set; }

        /// <summary>
        /// The null-conditional call returns null, not "--", when ResultDate has no value.
        /// </summary>
        public string DateText { get { return this.ResultDate?.ToString("MM/dd/yyyy"); } }

        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string ResultNameText { get { return !string.IsNullOrEmpty(ResultName) ? ResultName : "--"; } }

        /// <summary>
        /// Builds the same id-and-flag JSON as the other records, and a missing EhrResultId becomes
        /// 0.
        /// </summary>
        public string DataColumn
        {
            get
            {
                var dataColumn = new CustomDataColumn();
                dataColumn.Id = this.EhrResultId.HasValue ? this.EhrResultId.Value : 0;
                dataColumn.UserInd = this.UserInd != null && this.UserInd.Value;
                return JsonConvert.SerializeObject(dataColumn);
            }
        }
    }
}
