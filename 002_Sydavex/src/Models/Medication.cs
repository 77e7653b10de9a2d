/*
 * Models a medication entry as read, lookup entries for dosage units, strength units and route
 * types, and the payload sent to save an entry. The record pairs each unit or route id with its
 * name and builds display text that puts "--" in place of empty parts. DataColumn packs its id and
 * user flag into JSON through CustomDataColumn. The payload carries the editable fields with ids
 * only and uses DateTimeOffset dates.
 */
using Newtonsoft.Json;
using System;

namespace Sydavex.Models
{
    public class Medication
    {
        public long? EhrId { get; set; }

        public long? EhrMedicationId { get; set; }

        public string Comments { get; set; }

        public string CurrentMedication { get; set; }

        public string Dosage { get; set; }

        public string DosageUnit { get; set; }

        public byte? DosageUnitId { get; set; }

        public string EhrTypeName { get; set; }

        public DateTime? EndDate { get; set; }

        public string Freq { get; set; }

        public string Indication { get; set; }

        public string MedicationName { get; set; }

        public string MedicineRouteType { get; set; }

        public byte? MedicineRouteTypeId { get; set; }

        public string OrderingClinician { get; set; }

        /// <summary>
        /// PersonId is a string here, while the request payload uses a Guid.
        /// </summary>
        public string PersonId { get; set; }

        public string Signature { get; set; }

        public DateTime? StartDate { get; set; }

        public string Strength { get; set; }

        public byte? StrengthUnitId { get; set; }

        public string StrengthUnit { get; set; }

        public string Frequency { get; set; }

        public string Identifier { get; set; }

        public bool? UserInd { get; set; }

        /// <summary>
        /// Joins amount and unit with a space and fills each empty side separately: "5" and "mg"
        /// give "5 mg", a missing unit gives "5 --", and both empty give "-- --".
        /// </summary>
        public string DosageText { get { return (!string.IsNullOrEmpty(this.Dosage) ? this.Dosage : "--") + " " + (!string.IsNullOrEmpty(this.DosageUnit) ? this.DosageUnit : "--"); } }

        public string StrengthText { get { return (!string.IsNullOrEmpty(this.Strength) ? this.Strength : "--") + " " + (!string.IsNullOrEmpty(this.StrengthUnit) ? this.StrengthUnit : "--"); } }

        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string MedicationNameText { get { return !string.IsNullOrEmpty(MedicationName) ? MedicationName : "--"; } }

        /// <summary>
        /// Reads Frequency, not Freq; the request payload carries only Freq.
        /// </summary>
        public string FrequencyText { get { return !string.IsNullOrEmpty(Frequency) ? Frequency : "--"; } }

        /// <summary>
        /// A missing EhrMedicationId is written as 0, so an unsaved entry with UserInd true gives
        /// {"Id":0,"UserInd":true}.
        /// </summary>
        public string DataColumn
        {
            get
            {
                var dataColumn = new CustomDataColumn();
                dataColumn.Id = this.EhrMedicationId.HasValue ? this.EhrMedicationId.Value:0;
                dataColumn.UserInd = this.UserInd != null && this.UserInd.Value;
                return JsonConvert.SerializeObject(dataColumn);
            }
        }

    }

    public class DosageUnit
    {
        public byte? Id { get; set; }

        public string DosageUnitName { get; set; }

        public string DosageUnitFullName { get; set; }
    }

    public class StregnthUnit
    {
        public byte? Id { get; set; }

        public string StrengthUnitName { get; set; }

        public string StrengthUnitFullName { get; set; }
    }

    public class MedicationRouteType
    {
        public byte? Id { get; set; }

        public string MedicineRouteTypeName { get; set; }

        public string MedicineRouteTypeFullName { get; set; }
    }

    public class MedicationRequestModel
    {
        public long? EhrId { get; set; }

        public Guid PersonId { get; set; }

        public string Comments { get; set; }

        public string CurrentMedication { get; set; }

        public string Dosage { get; set; }

        public byte? DosageUnitId { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public string Freq { get; set; }

        public string Indication { get; set; }

        public string MedicationName { get; set; }

        public byte? MedicineRouteTypeId { get; set; }

        public string OrderingClinician { get; set; }

        public string Signature { get; set; }

        public DateTimeOffset? StartDate { get; set; }

        public string Strength { get; set; }

        public byte? StrengthUnitId { get; set; }
    }
}
