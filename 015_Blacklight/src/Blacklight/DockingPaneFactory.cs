using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Helper for configuring connection from BL device to network.
    /// Handles TDM configuration.
    /// </summary>
    internal class DockingPaneFactory : MemoryTable
    {
        #region Fields
        /// <summary>
        /// Number of BL channels.
        /// </summary>
        private readonly ushort channelCount;

        /// <summary>
        /// First TDM slot to use.  Zero indexed.
        /// </summary>
        private readonly int startSlot;

        /// <summary>
        /// Number of MADI links.
        /// </summary>
        private readonly int madiLinkCount;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneFactory"/> class.
        /// </summary>
        /// <param name="index">Zero-indexed BL port; the first TDM slot is this index times the BL channel count.</param>
        /// <param name="sampleRate">Sample rate of BL device to connect.</param>
        public DockingPaneFactory(int index, SampleRate sampleRate)
        {
            this.channelCount = sampleRate.BlacklightConnectionChannelCount();
            // The start slot is the port index times the channel count. At 128 channels, port 2
            // starts at slot 256.
            this.startSlot = index * this.channelCount;
            // Each MADI link carries 64 channels, so 128 channels need 2 links; a count below 64
            // gives 0 links and disconnects every connector.
            this.madiLinkCount = this.channelCount / 64;
        }
        #endregion

        #region IBlacklightPortDriverTdmConfiguration Members
        /// <inheritdoc />
        public override void UncheckControlAndPublishAssistant(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            MadiConnector[] blacklightMadiPortDrivers = madiConnectors.ToArray();
            int n = this.startSlot;
            foreach (MadiConnector port in blacklightMadiPortDrivers.Take(this.madiLinkCount))
            {
                // Consecutive connectors get adjacent 64-slot blocks beginning at startSlot.
                port.ConfigureConnectionsToTdmSlots((ushort)64, n);
                n += 64;
            }

            // Surplus connectors are released from TDM slots.
            foreach (MadiConnector driver in blacklightMadiPortDrivers.Skip(this.madiLinkCount))
            {
                driver.DisconnectFromTdmSlots();
            }
        }
        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format(
                "TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]",
                this.channelCount,
                this.startSlot,
                this.madiLinkCount
            );
        }
    }
}
