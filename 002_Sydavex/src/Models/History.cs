/*
 * Models a health history entry with its relationship and severity, plus the request payload used
 * to send one. The record has display helpers that put "--" in place of empty text.
 */
namespace Sydavex.Models
{
    public class History
    {
        public long EhrHistoryId { get; set; }

        public string HistoryName { get; set; }

        public string Relationship { get; set; }

        public byte? RelationshipId { get; set; }

        public string Severity { get; set; }

        public string OtherRelationshipName { get; set; }

        public string Comments { get; set; }

        public long? EhrId { get; set; }

        public string EhrTypeName { get; set; }

        public System.Guid? PersonId { get; set; }

        public bool? UserInd { get; set; }

        public string SourceText { get { return "Source: " + (!string.IsNullOrEmpty(this.EhrTypeName) ? this.EhrTypeName : "--"); } }

        public string HistoryNameText { get { return !string.IsNullOrEmpty(HistoryName) ? HistoryName : "--"; } }
    }

    /// <summary>
    /// Carries the same editable fields without the display helpers. RelationshipId is an int here,
    /// while the record stores a byte.
    /// </summary>
    public class HistoryRequestModel
    {
        public int? EhrId { get; set; }

        public System.Guid PersonId { get; set; }

        public string Comments { get; set; }

        public string HistoryName { get; set; }

        public string OtherRelationshipName { get; set; }

        public int? RelationshipId { get; set; }

        public string Severity { get; set; }
    }
}
