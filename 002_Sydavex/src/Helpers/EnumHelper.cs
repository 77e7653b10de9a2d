namespace Sydavex.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Use to get the description of the given Enum value.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Use to get the description of the given Enum value.
        /// </summary>
        public static string GetDescription<T>(T value)
        {
            // The member name is the fallback, returned when no DescriptionAttribute is present.
            string description = value.ToString();
            // Value must be a declared member of its enum: otherwise GetField returns null and the
            // next line throws.
            var fieldInfo = value.GetType().GetField(value.ToString());
            string attributeName = fieldInfo.CustomAttributes.FirstOrDefault(r=>r.AttributeType.Name.Equals("DescriptionAttribute"))?.AttributeType.Name;
            if (!String.IsNullOrEmpty(attributeName) &&
            attributeName == "DescriptionAttribute")
            {
                var attributes = fieldInfo.GetCustomAttributes(
                    typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (attributes != null)
                {
                    // The first DescriptionAttribute wins; an empty array falls back to the member
                    // name.
                    description = (attributes.Length > 0)
                    ? attributes[0].Description
                    : value.ToString();
                }
            }

            return description;
        }
    }
}
