using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Maps DSP into MADI audio using a selected number of
    /// MADI ports concurrently to serve the displayed channels in
    /// the display area.
    /// </summary>
    internal class DockingPaneScope : DriveEditor
    {
        /// <summary>
        /// Fixed channel width of one MADI port, independent of the sample rate.
        /// </summary>
        private const ushort MadiPortChannelCount = 64;

        /// <summary>
        /// Creates a new instance of 
        /// <see cref="DockingPaneScope"/>.
        /// </summary>
        /// <param name="sessionLayout">
        /// The index of the session.
        /// </param>
        /// <param name="sampleRate">
        /// Current sample rate
        /// </param>
        public DockingPaneScope(int sessionLayout, SampleRate sampleRate)
        {
            _tdmChannelOffset = sampleRate.BlacklightConnectionChannelCount();

            // Each session claims one block of Blacklight channels, so its first TDM slot is index
            // times block size.
            _tdmStartSlot = sessionLayout * _tdmChannelOffset;
            // Example: a 128-channel block over 64-channel ports connects 2 ports; a remainder is
            // dropped.
            _connectedMadiChannelCount = _tdmChannelOffset / MadiPortChannelCount;
        }

        /// <summary>
        /// Disconnects and then reconnects 
        /// selected terminal channels of selcted MADI ports 
        /// to/from <paramref name="madiConnectors" />.
        /// </summary>
        /// <param name="madiConnectors">
        /// A collection of <see cref="MadiConnector"/>s.
        /// </param>
        public override void DisconnectImageAndReplaceBuilder(System.Collections.Generic.IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            var connectorsArray = madiConnectors.ToArray();

            var firstPortAddress = _tdmStartSlot;

            // Each connector takes the next 64-slot window from the start slot; the let side
            // effect needs the single ordered evaluation ToArray gives.
            var connectedConnectors = (from madiConnector in connectorsArray.Take(_connectedMadiChannelCount)
                                       let portAddress = firstPortAddress
                                       let _ = firstPortAddress += MadiPortChannelCount
                                       select new
                                       {
                                           madiConnector,
                                           portAddress
                                       }).ToArray();

            foreach (var port in connectedConnectors)
            {
                port.madiConnector.ConfigureConnectionsToTdmSlots(MadiPortChannelCount, port.portAddress);
            }

            // Remaining ports are disconnected so they keep no slots from an earlier layout.
            foreach (var madiConnector in connectorsArray.Skip(_connectedMadiChannelCount))
            {
                madiConnector.DisconnectFromTdmSlots();
            }
        }

        /// <summary>
        /// Describes the channel count, start slot and connected MADI ports.
        /// </summary>
        /// <returns>A description of this configuration.</returns>
        public override string ToString()
        {
            return string.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", _tdmChannelOffset, _tdmStartSlot, _connectedMadiChannelCount);
        }

        private readonly int _tdmStartSlot;
        private readonly ushort _tdmChannelOffset;
        private readonly int _connectedMadiChannelCount;
    }
}
