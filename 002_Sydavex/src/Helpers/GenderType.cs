/*
 * Gender options 1 to 3 with labels; default(GenderType), 0, names no member.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum GenderType
    {
        [Description("Male")]
        Male = 1,
        [Description("Female")]
        Female = 2,
        [Description("Not Specified")]
        NotSpecified = 3
    }
}
