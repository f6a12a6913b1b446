/*
 * AFL source for a monitor section: None, AFL 1 or AFL 2, each with a display description.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum MonitorSectionAFLSource
    {
        [System.ComponentModel.Description("None")]
        None,
        [System.ComponentModel.Description("AFL 1")]
        AFL1,
        [System.ComponentModel.Description("AFL 2")]
        AFL2
    }
}
