namespace Sydavex.Extensions
{
    using System;

    /// <summary>
    /// Extends the double to keep it between a min and max value.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Use to keep the value between the given minimum and maximum.
        /// </summary>
        public static double Clamp(this double self, double min, double max)
        {
            // Example: 5.0.Clamp(0, 3) gives 3. If min exceeds max, max is returned.
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
