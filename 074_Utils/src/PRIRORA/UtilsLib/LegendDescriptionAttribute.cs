using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// The legend shown for an enum member on a control's own display, shorter than its
    /// Description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LegendDescriptionAttribute : Attribute
    {
        public LegendDescriptionAttribute(string legendDescription)
        {
            LegendDescription = legendDescription;
        }

        public string LegendDescription { get; }
    }
}
