/*
 * Defines headphone sources numbered implicitly from ControlRoomMonitor = 0 to Solo = 5.
 */
using System.ComponentModel;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public enum MonitorHeadphoneSource
    {
        [ShortDescription("Mon")]
        [Description("Monitor")]
        ControlRoomMonitor,
        /// <summary>
        /// Each member has a full Description and an abbreviated ShortDescription; the three
        /// StudioMonitor members are labelled Foldback A to C, so label text and member name
        /// differ.
        /// </summary>
        [ShortDescription("FB A")]
        [Description("Foldback A")]
        StudioMonitorA,
        [ShortDescription("FB B")]
        [Description("Foldback B")]
        StudioMonitorB,
        [ShortDescription("FB C")]
        [Description("Foldback C")]
        StudioMonitorC,
        [ShortDescription("Lstn")]
        [Description("Listen")]
        Listen,
        [ShortDescription("Solo")]
        [Description("Solo")]
        Solo
    }
}
