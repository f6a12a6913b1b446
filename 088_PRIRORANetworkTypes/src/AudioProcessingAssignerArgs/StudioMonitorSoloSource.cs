/*
 * Solo source for a studio monitor: None is 0, the two AFL buses are 1 and 2, and the two PFL
 * buses are 3 and 4.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum StudioMonitorSoloSource
    {
        [Description("None")]
        None = 0,
        [Description("AFL Bus 1")]
        AflBus1 = 1,
        [Description("AFL Bus 2")]
        AflBus2 = 2,
        [Description("PFL Bus 1")]
        PflBus1 = 3,
        [Description("PFL Bus 2")]
        PflBus2 = 4
     }
}
