/*
 * Outcomes of a sample rate change request, each with a Description attribute; besides the results
 * shared with clock status requests, it adds RateIsFixed and RateUnsupported, and the values run
 * implicitly from Ok as 0 to CommsFailed as 5.
 */
using System.ComponentModel;

namespace PRIRORA.DanteDotNet.Routing
{
    public enum SampleRateChangeRequestResult
    {
        [Description("Sample rate change request accepted")]
        Ok,
        [Description("Requested rate is the same as "
                     + "the one already in use")]
        NoChange,
        [Description("Not accepting requests because initial sample rate status "
                     + "has not been established")]
        StateUnestablished,
        [Description("Rate is fixed and can not be changed remotely")]
        RateIsFixed,
        [Description("Rate is not supported by the device")]
        RateUnsupported,
        [Description("Failed to communicate with the device")]
        CommsFailed

    }
}
