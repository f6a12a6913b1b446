/*
 * Outcomes of a clock status change request; each value carries human-readable text in a
 * Description attribute, which can be read through System.ComponentModel or reflection.
 */
using System.ComponentModel;

namespace PRIRORA.DanteDotNet.Routing
{
    public enum ClockStatusChangeRequestResult
    {
        [Description("Clocking status change request accepted")]
        Ok,
        [Description("Requested clocking status is the same as "
                     + "the one already in use")]
        NoChange,
        [Description("Not accepting requests because initial clocking status "
                     + "has not been established")]
        StateUnestablished,
        [Description("Failed to communicate with the device")]
        CommsFailed

    }
}
