using PRIRORA.NetworkTypes.IODevice;
using Options;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.Blacklight
{
    /// <summary>   A secondary blacklight port driver. </summary>
    public class SecondaryBlacklightPortDriver : BlacklightPortDriver
    {
        /// <summary>   Initializes a new instance of the <see cref="SecondaryBlacklightPortDriver"/> class. </summary>
        /// <param name="portIndex">        The port index. </param>
        /// <param name="redundancyRank">   The redundancy rank. </param>
        internal SecondaryBlacklightPortDriver(int portIndex, RedundancyRank redundancyRank) : base(portIndex, redundancyRank)
        {
            // Only broadcast-family builds get an error state monitor on the secondary port.
            // Elsewhere ErrorStateMonitor is left as the base constructor set it.
            if(Options.Options.IsBroadcastFamily)
                ErrorStateMonitor = new BlacklightPortErrorStateMonitor(this);
        }

        /// <summary>   Configure redundancy. </summary>
        /// <param name="redundancyEnabled">    True to redundancy enabled. </param>
        /// <param name="redundancyScheme">     The redundancy scheme. </param>
        public override void ConfigureRedundancy(bool redundancyEnabled, RedundancyScheme redundancyScheme)
        {
            // The rank is always Secondary here, whatever rank the driver was constructed with,
            // and the argument order differs from the public overload.
            ConfigureRedundancy(redundancyScheme, RedundancyRank.Backup, redundancyEnabled);
        }
    }
}
