namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension methods that apply to values of any type.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool IsIn<T>(this T value, params T[] values)
        {
            return values.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
