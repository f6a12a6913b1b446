using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on the parameter id entry whose parameter holds the local ownership state (the first entry carrying it counts).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ProvidesLocalOwnershipStateAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it carries no data, so the attribute's presence alone matters.
        /// </summary>
        public ProvidesLocalOwnershipStateAttribute() {}
    }
}
