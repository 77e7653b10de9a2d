/*
 * Turns a list of items into one headed group for a grouped list, adding a title, a subtitle and a
 * numeric value. The questionnaire variant also carries a subsection key and a flag for showing
 * its subtitle.
 */
using System.Collections.Generic;

namespace Sydavex.Models
{
    public class PageTypeGroup<T> : List<T>
    {
        public string Title { get; set; }

        public int Value { get; set; }

        public string Subtitle { get; set; }

        public static IList<PageTypeGroup<T>> All { get; private set; }
    }

    public class QuestionnairePageTypeGroup<T> : List<T>
    {
        public string Title { get; set; }

        public int Value { get; set; }

        public string Subtitle { get; set; }

        public string SubSectionKey { get; set; }

        public bool IsSubTitleVisible { get; set; }

        public static IList<PageTypeGroup<T>> All { get; private set; }

    }
}
