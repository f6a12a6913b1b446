/*
 * Switch modes for a monitor section format component, with display text; the values are implicit,
 * 0 to 2.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum MonitorSectionFormatComponentSwitchMode
    {
        [System.ComponentModel.Description("Mute")]
        Mute,
        [System.ComponentModel.Description("Solo")]
        Solo,
        [System.ComponentModel.Description("Phase Invert")]
        PhaseInvert
    }
}
