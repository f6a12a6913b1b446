using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// PRIRORA 360 Nucleus analogue inputs can be microphone or line-level
    /// </summary>
    public enum AnalogueInputMode
    {
        /// <summary>
        /// Mic is 0, so an unset input mode reads as Mic.
        /// </summary>
        [Description("Mic")]
        Mic,
        [Description("Line")]
        Line
    }
}
