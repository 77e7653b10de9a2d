/*
 * Holds the health questionnaire models: a person's questionnaire with its questions, each
 * question's input fields and their options, and page-level counts of questions and answers.
 * HealthQuestion turns its fields into display text with one line per field. It also lets a caller
 * set a replacement text, which wins whenever it is non-empty.
 */
using System;
using System.Linq;

namespace Sydavex.Models
{
    #region HPQ

    public class HealthQuestionnaireResponseModel
    {
        public Guid PersonId { get; set; }

        public string QuestionnaireType { get; set; }
        public HealthQuestion[] Questions { get; set; }
    }

    public class HealthQuestion
    {
        private string _formattedOptionText;
        public long QuestionId { get; set; }

        public int Index { get; set; }

        public string QuestionDesc { get; set; }

        public string QuestionnaireType { get; set; }

        public string QuestionText { get; set; }

        public string SubSectionKey { get; set; }

        public string SubSectionName { get; set; }

        public string SubSectionTitle { get; set; }

        public Field[] Fields { get; set; }

        public string[] Answers { get; set; }

        public bool? IsAnswerGiven { get; set; }//Answered

        /// <summary>
        /// For each field, uses "--" when the value is empty and rewrites a parsable date in the
        /// current culture's short date form. It then swaps any value other than "--" for the text
        /// of the matching option. A field labelled "Smoker" with value "1" and an option 1→Yes,
        /// plus an empty unlabelled field, gives "Smoker: Yes\n--". A value that matches no option
        /// leaves nothing after the label.
        /// </summary>
        public string FormattedText
        {
            get
            {
                var text = string.Empty;
                for (int i = 0; i < Fields.Count(); i++)
                {
                    var field = Fields[i];
                    string val = (!string.IsNullOrEmpty(field.Value)) ? field.Value : "--";
                    if (field.FieldDataType == "date")
                    {
                        DateTime fieldVal;
                        bool ValidDate = DateTime.TryParse(val, out fieldVal);
                        if (ValidDate)
                            val = fieldVal.ToShortDateString();
                    }

                    if (val!="--" && field.Options != null && field.Options.Count() > 0)
                    {
                        // The date rewrite runs first, so an option lookup on a date field
                        // compares against the reformatted text.
                        val = field.Options.FirstOrDefault(x => x.Value == val)?.Text;
                    }
                    text = text + ((!string.IsNullOrEmpty(field.LabelText)) ? (field.LabelText + ": ") : string.Empty) + val + ((i < Fields.Count() - 1) ? "\n" : string.Empty);
                }
                return text;
            }
        }

        /// <summary>
        /// Setting null or an empty string makes the getter fall back to the computed FormattedText
        /// again.
        /// </summary>
        public string FormattedOptionText
        {
            get
            {
                if (string.IsNullOrEmpty(_formattedOptionText))
                {
                    return FormattedText;
                }
                else
                {
                    return _formattedOptionText;
                }
            }
            set
            {
                _formattedOptionText = value;
            }
        }
    }

    public class Field
    {
        public string FieldId { get; set; }

        public string FieldDataType { get; set; }

        public string FieldStringLength { get; set; }

        public string FieldType { get; set; }

        public string LabelText { get; set; }

        public Option[] Options { get; set; }

        public string Value { get; set; }
    }

    public class Option
    {
        public string Text { get; set; }

        public string Value { get; set; }
    }

    public class QuestionnaireResponseModel
    {
        public int TotalQuestions { get; set; }//Question Count

        public int TotalQuestionAnswered { get; set; }//Answered Count

        public HealthQuestion Question { get; set; }
    }

    public class SelectedAnswers
    {
        public string FieldId { get; set; }

        public string SelectedText { get; set; }

        public string SelectedValue { get; set; }
    }

    /// <summary>
    /// Has the same shape as QuestionnaireResponseModel.
    /// </summary>
    public class HPQ
    {
        public int TotalQuestions { get; set; }//Question Count

        public int TotalQuestionAnswered { get; set; }//Answered Count

        public HealthQuestion Question { get; set; }
    }
    #endregion
}
