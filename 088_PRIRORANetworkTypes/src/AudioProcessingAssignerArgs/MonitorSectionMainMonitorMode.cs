/*
 * Main monitor format for a monitor section; Description gives display labels, and FiveOne shows
 * as 5.1.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum MonitorSectionMainMonitorMode
    {
        [System.ComponentModel.Description("Mono")]
        Mono,
        [System.ComponentModel.Description("Stereo")]
        Stereo,
        [System.ComponentModel.Description("5.1")]
        FiveOne
    }
}
