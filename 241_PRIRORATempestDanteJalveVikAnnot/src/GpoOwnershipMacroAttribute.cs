using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on device parameter id entries that own, take or release the ownership of all GPOs at once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class GpoOwnershipMacroAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it carries no data, so the attribute's presence alone matters.
        /// </summary>
        public GpoOwnershipMacroAttribute() {}
    }
}
