using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on parameter id entries that apply only while the analogue input is in mic mode (read-only otherwise).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class MicModeOnlyAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it carries no data, so the attribute's presence alone matters.
        /// </summary>
        public MicModeOnlyAttribute() {}
    }
}
