using System.Reflection;

namespace PRIRORA.NetworkTypes.Enums
{
    /// <summary>
    /// Defines a meter type used across all elements of an Oracle mixer
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public enum OracleMeterType
    {
        /// <summary>
        /// The order sets each value, so new meter types go at the end; renaming is off so names
        /// stay as written.
        /// </summary>
        ChannelSignalMeter,

        TrackBusMeter,
        AuxBusMeter,
        MasterBusMeter,
        StereoReturnMeter,

        MonitorMeter,
        
        BusCompressor,
        
        DynamicEq,
        TransientExpander
    }
}
