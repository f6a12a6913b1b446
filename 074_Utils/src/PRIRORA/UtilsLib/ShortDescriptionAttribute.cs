using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A compact label for an enum member, for displays too narrow for its Description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ShortDescriptionAttribute : Attribute
    {
        public ShortDescriptionAttribute(string shortDescription)
        {
            ShortDescription = shortDescription;
        }

        public string ShortDescription { get; }
    }
}
