/*
 * Monitor section 1 or 2, stored as values 0 and 1, with display names.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum MonitorSectionId
    {
        [System.ComponentModel.Description("Monitor 1")]
        MonitorSection1,

        [System.ComponentModel.Description("Monitor 2")]
        MonitorSection2
    }
}
