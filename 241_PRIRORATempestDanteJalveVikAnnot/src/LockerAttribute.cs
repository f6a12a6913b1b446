using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on types that offer access to the underlying lock object.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LockerAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it carries no data, so the attribute's presence alone matters, and
        /// AllowMultiple false permits one per element.
        /// </summary>
        public LockerAttribute() {}
    }
}
