/*
 * PFL source for a monitor section: None is the default 0, then PFL bus 1 or 2.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum MonitorSectionPFLSource
    {
        [System.ComponentModel.Description("None")]
        None,
        [System.ComponentModel.Description("PFL 1")]
        PFL1,
        [System.ComponentModel.Description("PFL 2")]
        PFL2
    }
}
