/*
 * Holds one allergy entry from a person's health record, with display helpers that put "--" in
 * place of empty text. Reaction, status and type each come as a numeric id beside its text name.
 */
using System;

namespace Sydavex.Models
{
    public class Allergy
    {
        public string AllergyName { get; set; }

        public string AllergyReaction { get; set; }

        public byte? AllergyReactionId { get; set; }

        public string AllergySeverity { get; set; }

        public string AllergyStatus { get; set; }

        public byte? AllergyStatusId { get; set; }

        public string AllergyType { get; set; }

        public byte? AllergyTypeId { get; set; }

        public string Comments { get; set; }

        public long EhrAllergyId { get; set; }

        public int? EhrId { get; set; }

        public string EhrTypeName { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public string PersonId { get; set; }

        public DateTimeOffset? StartDate { get; set; }

        public bool? UserInd { get; set; }

        /// <summary>
        /// Prefixes the record source, and gives "Source: --" when EhrTypeName is null or empty.
        /// </summary>
        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string AllergyNameText { get { return !string.IsNullOrEmpty(AllergyName) ? AllergyName : "--"; } }

        /// <summary>
        /// True only when UserInd holds true; a null or false UserInd gives false.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                if (UserInd.HasValue && UserInd == true)
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
