/*
 * Carries one lab order or result as received, with the order time, dates and patient details kept
 * as plain strings and a flag for whether the result was reviewed.
 */
namespace Sydavex.Models
{
    public class EhrLabResult
    {
        public int? EhrId { get; set; }

        public int EhrLabId { get; set; }

        public string OrderDateTime { get; set; }

        public string OrderTypeName { get; set; }

        public string PatientName { get; set; }

        public string StatusName { get; set; }

        public string PatientGender { get; set; }

        public string PatientDob { get; set; }

        public bool IsReviewed { get; set; }

        public string TestName { get; set; }

        public string FacilityName { get; set; }

        public int? LabTypeId { get; set; }

        public string LabTypeName { get; set; }

        public string ObrDate { get; set; }
    }
}
