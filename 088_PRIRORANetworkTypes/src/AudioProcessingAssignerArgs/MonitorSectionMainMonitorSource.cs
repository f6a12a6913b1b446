/*
 * Main monitor source for a monitor section: Primary is the default 0, and external inputs are 1
 * and 2.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum MonitorSectionMainMonitorSource
    {
        [System.ComponentModel.Description("Primary")]
        Primary,
        [System.ComponentModel.Description("Ext 1")]
        Ext1,
        [System.ComponentModel.Description("Ext 2")]
        Ext2
    }
}
