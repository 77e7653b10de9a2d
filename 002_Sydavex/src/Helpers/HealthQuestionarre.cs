/*
 * Defines the seven health questionnaire sections, each with a display label, plus two unlabeled
 * enums for a question field's kind of data and its input control.
 */
namespace Sydavex.Helpers
{
    public enum QuestionnaireType
    {
        [System.ComponentModel.Description("About You")]
        Aboutyou = 1,
        [System.ComponentModel.Description("Conditions")]
        Conditions = 2,
        [System.ComponentModel.Description("Screening & Exams")]
        ScreeningAndExams = 3,
        [System.ComponentModel.Description("Nutrition")]
        Nutrition = 4,
        [System.ComponentModel.Description("Tobacco & Alcohol")]
        TobaccoAndAlcohol = 5,
        [System.ComponentModel.Description("Exercise")]
        Exercice = 6,
        [System.ComponentModel.Description("Emotional Health")]
        EmotionalHealth = 7
    }
    /// <summary>
    /// The lowercase names read as number, text, date and bool when turned into strings.
    /// </summary>
    public enum HealthQuestionnaireFieldDataTypes
    {
        number = 1,
        text = 2,
        date = 3,
        /// <summary>
        /// The @ lets the keyword bool serve as the member name.
        /// </summary>
        @bool = 4
    }
    public enum HealthQuestionnaireFieldTypes
    {
        textbox = 1,
        radio = 2,
        dropdown = 3,
        checkboxlist = 4
    }
}
