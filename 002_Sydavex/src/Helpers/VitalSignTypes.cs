/*
 * Vital sign categories numbered 1 to 7, each with a display label.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum VitalSignTypes
    {
        [Description("Weight")]
        Weight = 1,
        [Description("Height")]
        Height = 2,
        [Description("Blood Pressure")]
        BloodPressure = 3,
        [Description("Blood Sugar/Glucose")]
        BloodSugarGlucose = 4,
        [Description("Pulse")]
        Pulse = 5,
        [Description("Cholesterol")]
        Cholesterol = 6,
        /// <summary>
        /// Other, 7, is the catch-all after the six named kinds.
        /// </summary>
        [Description("Other")]
        Other = 7
    }
}
