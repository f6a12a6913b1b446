using System.Collections.Generic;
using System.Linq;

using TdmConfiguration = Blacklight.TdmConfiguration;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Connect and configure BLII MADI ports for the TDM modes.
    /// </summary>
    internal class BlacklightTdmConfiguration : TdmConfiguration
    {
        #region Public functions

        /// <summary>
        /// Instantiate a new BlacklightTdmConfiguration.
        /// </summary>
        /// <param name="audioChannelCount">
        /// Audio Channel count matches networkInterfaceId.PortCount.
        /// </param>
        /// <param name="sampleRate">
        /// Sample rate of BL to determine the number of TDM channels per MADI channel.
        /// MADI Ports will be configured to use this mapping.
        /// </param>
        public BlacklightTdmConfiguration(int audioChannelCount, SampleRate sampleRate)
        {
            // Channel count depends on sample rate and decides how many 64-slot MADI ports are
            // used.
            m_BlacklightChannelCount = sampleRate.BlacklightConnectionChannelCount();
            // Slots of earlier audio channels come first; for example 2 channels at 128 channels
            // each start this connection at slot 256.
            m_StartOffsetForSharing = audioChannelCount * m_BlacklightChannelCount;

            // Integer division: each MADI port carries 64 TDM slots, so 128 channels connect 2
            // ports and any remainder under 64 is not connected.
            m_MadiPortCountForConnecting = m_BlacklightChannelCount / 64;
        }

        /// <summary>
        /// Configure MADI connectors for specified TDM mode.
        /// </summary>
        /// <param name="madiConnectors">
        /// A non-null, possibly empty enumerable of MADI ports configured for the
        /// appropriate TDM mode for the current BL connection. Some ports can remain
        /// unconnected if the BL connection does not use that many.
        /// </param>
        public override void ConfigureMadiConnectors(IEnumerable<MadiConnector> madiConnectors)
        {
            // Only asserted; a null enumerable would throw in ToArray below.
            PriroraAssert.Assert(madiConnectors != null);

            // Copy to array to avoid enumerating twice
            MadiConnector[] madiConnectorArray = madiConnectors.ToArray();

            // Each connected port takes the next consecutive block of 64 slots, e.g. 256, 320,
            // 384.
            var startTdmSlotIndexToConnect = m_StartOffsetForSharing;
            // Connect the first 0 - m_MadiPortCountForConnecting madiPorts and TDM slots and disconnect all others.
            foreach (MadiConnector madiPort in madiConnectorArray.Take<MadiConnector>(m_MadiPortCountForConnecting)) {
                madiPort.ConfigureConnectionsToTdmSlots(64, startTdmSlotIndexToConnect);
                startTdmSlotIndexToConnect += 64;
            }

            // Ports beyond the connection's needs are explicitly disconnected so no stale slot
            // connections remain from an earlier scheme.
            foreach (var madiPort in madiConnectorArray.Skip(m_MadiPortCountForConnecting)) {
                madiPort.DisconnectFromTdmSlots();
            }
        }

        /// <remarks>for debugging.</remarks>
        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]",
                m_BlacklightChannelCount, m_StartOffsetForSharing, m_MadiPortCountForConnecting);
        }

        #endregion

        #region Member variables

        readonly ushort m_BlacklightChannelCount;

        readonly int m_StartOffsetForSharing;
        readonly int m_MadiPortCountForConnecting;

        #endregion
    }
}
