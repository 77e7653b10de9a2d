/*
 * Models a vital sign reading and the payload for saving one. VitalSignTypeId, cast to
 * VitalSignTypes, drives every type-specific getter: the icon file, the value text with its unit,
 * the field labels, and whether a second value is shown. Only blood pressure and cholesterol use
 * VitalSignValue2. Those getters read VitalSignTypeId.Value, so the id must be set before any of
 * them is read.
 */
using System;
using Sydavex.Helpers;

namespace Sydavex.Models
{
    public class Measurement
    {
        public string EhrTypeName { get; set; }

        public long? EhrVitalSignId { get; set; }

        public DateTime VitalSignDateTime { get; set; }

        public byte? VitalSignTypeId { get; set; }

        public string VitalSignTypeName { get; set; }

        public decimal? VitalSignValue1 { get; set; }

        public decimal? VitalSignValue2 { get; set; }

        public long? EhrId { get; set; }

        public string Comments { get; set; }

        public Guid? PersonId { get; set; }

        public bool? UserInd { get; set; }

        /// <summary>
        /// Shows the reading date in the current culture's short date form; the source name itself
        /// is returned by Source.
        /// </summary>
        public string SourceText { get { return "Date: " + this.VitalSignDateTime.ToShortDateString(); } }

        public string Source { get { return string.IsNullOrEmpty(this.EhrTypeName) ? "--" : this.EhrTypeName; } }

        /// <summary>
        /// Formats with at most two decimals and no trailing zeros: 72.50 gives "72.5", 120 gives
        /// "120", and 98.456 gives "98.46". A missing value gives an empty string.
        /// </summary>
        public string VitalSignValue1Text
        {
            get
            {
                if (!VitalSignValue1.HasValue)
                    return string.Empty;

                return VitalSignValue1.Value.ToString("0.##");
            }
        }

        public string VitalSignValue2Text
        {
            get
            {
                if (!VitalSignValue2.HasValue)
                    return string.Empty;
                return VitalSignValue2.Value.ToString("0.##");
            }
        }

        /// <summary>
        /// Picks the icon file by reading type; any type outside the six listed gets an empty name.
        /// </summary>
        public string IconImage {
            get {
                switch ((VitalSignTypes)this.VitalSignTypeId.Value)
            {
                case VitalSignTypes.Weight:
                    return "weight_icon.png";
                case VitalSignTypes.Height:
                    return "height_icon.png";
                case VitalSignTypes.BloodPressure:
                    return "blood_pressure_icon.png";
                case VitalSignTypes.BloodSugarGlucose:
                    return "blood_sugar_icon.png";
                case VitalSignTypes.Pulse:
                    return "biometrics_icon.png";
                case VitalSignTypes.Cholesterol:
                    return "cholesterol_icon.png";
                default:
                    return "";
                    }
                }
            }

        /// <summary>
        /// Each nullable value is boxed into Convert.ToInt32(object), which gives 0 for null and
        /// rounds halves to even. A Value1 of 120.4 and a Value2 of 79.6 give "Systolic: 120 |
        /// Diastolic: 80", and 72.5 shows as "72 lbs".
        /// </summary>
        public string ValueText
        {
            get
            {
                switch ((VitalSignTypes)this.VitalSignTypeId.Value)
                {
                    case VitalSignTypes.Weight:
                        return Convert.ToInt32(VitalSignValue1).ToString() + " lbs";
                    case VitalSignTypes.Height:
                        return Convert.ToInt32(VitalSignValue1).ToString() + " inches";//Height
                    case VitalSignTypes.BloodPressure:
                        return "Systolic: " + Convert.ToInt32(VitalSignValue1).ToString() + " | Diastolic: " + Convert.ToInt32(VitalSignValue2).ToString();
                    case VitalSignTypes.BloodSugarGlucose:
                        return Convert.ToInt32(VitalSignValue1).ToString() + " mg/dl";
                    case VitalSignTypes.Pulse:
                        return Convert.ToInt32(VitalSignValue1).ToString() + " bpm";
                    case VitalSignTypes.Cholesterol:
                        return "mg: " + Convert.ToInt32(VitalSignValue1).ToString() + " | dl: " + Convert.ToInt32(VitalSignValue2).ToString();
                    default:
                        return "";
                }
            }
        }

        public string Value1Label
        {
            get
            {
                switch ((VitalSignTypes)this.VitalSignTypeId.Value)
                {
                    case VitalSignTypes.Weight:
                        return "Weight (lbs)";
                    case VitalSignTypes.Height:
                        return "Height (inches)";
                    case VitalSignTypes.BloodPressure:
                        return "Systolic";
                    case VitalSignTypes.BloodSugarGlucose:
                        return "Blood Sugar/Glucose";
                    case VitalSignTypes.Pulse:
                        return "Pulse (bpm)";
                    case VitalSignTypes.Cholesterol:
                        return "Mg";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Only the two types with a second value have a second label; every other type gets "--".
        /// </summary>
        public string Value2Label
        {
            get
            {
                switch ((VitalSignTypes)this.VitalSignTypeId.Value)
                {
                    case VitalSignTypes.BloodPressure:
                        return "Diastolic";
                    case VitalSignTypes.Cholesterol:
                        return "Dl";
                    default:
                        return "--";
                }
            }
        }

        /// <summary>
        /// Hides the second value for every type except blood pressure and cholesterol, matching
        /// Value2Label.
        /// </summary>
        public bool IsValue2Hidden
        {
            get
            {
                switch ((VitalSignTypes)this.VitalSignTypeId.Value)
                {
                    case VitalSignTypes.BloodPressure:
                    case VitalSignTypes.Cholesterol:
                        return false;
                    default:
                        return true;
                }
            }
        }
    }

    /// <summary>
    /// The payload requires a type and a first value, while the second value stays nullable for
    /// single-value types. The reading time is a DateTimeOffset here.
    /// </summary>
    public class MeasurementRequestModel
    {
        public long? EhrId { get; set; }

        public Guid PersonId { get; set; }

        public string Comments { get; set; }

        public DateTimeOffset VitalSignDateTime { get; set; }

        public byte VitalSignTypeId { get; set; }

        public decimal VitalSignValue1 { get; set; }

        public decimal? VitalSignValue2 { get; set; }       
    }
}
