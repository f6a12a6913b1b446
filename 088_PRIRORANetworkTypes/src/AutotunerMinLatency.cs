using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Allowable minimum delays due to pitch change latency
    /// </summary>
    public enum AutotunerMinLatency
    {
        /// <summary>
        /// OneMs is 0, so an unset minimum latency reads as 1ms, the setting the comment warns
        /// about.
        /// </summary>
        [Description("1ms")]   OneMs,       // 1ms does not allow for plosives.
        [Description("10ms")]  TenMs,
        [Description("25ms")]  TwentyFiveMs,
    }
}
