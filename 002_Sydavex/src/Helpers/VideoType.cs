/*
 * Video kinds; only LearnMore, value 1, is defined, with a label.
 */
using System.ComponentModel;

namespace Sydavex.Helpers
{
    public enum VideoType
    {
        [Description("LearnMore")]
        LearnMore = 1,
    }
}
