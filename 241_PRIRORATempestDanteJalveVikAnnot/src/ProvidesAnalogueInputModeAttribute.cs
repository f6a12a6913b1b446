using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on the parameter id entry whose parameter holds the analogue input mode (mic or line).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ProvidesAnalogueInputModeAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it carries no data, so the attribute's presence alone matters.
        /// </summary>
        public ProvidesAnalogueInputModeAttribute() {}
    }
}
