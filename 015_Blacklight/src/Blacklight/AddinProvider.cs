using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Maps DSP into MADI audio using as many
    /// MADI ports as the Blacklight channel count needs.
    /// </summary>
    internal class AddinProvider : DriveEditor
    {
        /// <summary>
        /// Creates a new instance of <see cref="AddinProvider"/>.
        /// </summary>
        /// <param name="sampleRate">
        /// Current sample rate
        /// </param>
        public AddinProvider(SampleRate sampleRate)
        {
            // The per-port channel count at this rate doubles as the stride between consecutive
            // port addresses.
            _tdmChannelOffset = (ushort)sampleRate.MadiConnectionChannelCount();
            var displayedChannelCount = sampleRate.BlacklightConnectionChannelCount();
            // Number of MADI ports needed to carry the Blacklight channel count; integer division
            // drops any partial port.
            _tdmStartSlot = displayedChannelCount / _tdmChannelOffset;
        }

        /// <summary>
        /// Disconnects and then reconnects 
        /// selected terminal channels of selcted MADI ports 
        /// to/from <paramref name="madiConnectors" />.
        /// </summary>
        /// <param name="madiConnectors">
        /// A collection of <see cref="MadiConnector"/>s.
        /// </param>
        public override void DisconnectImageAndReplaceBuilder(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            // Materialised once so First, Take and Skip all see the same sequence; an empty input
            // makes First throw.
            var connectorsArray = madiConnectors.ToArray();

            // Addresses start at the first connector's own index times the stride, not at zero.
            var firstPortAddress = connectorsArray.First().Index * _tdmChannelOffset;

            // The second let advances the running address as a side effect, so each connector gets
            // the previous address plus one stride; this relies on ToArray evaluating the query
            // once, in order.
            var connectedConnectors = (from madiConnector in connectorsArray.Take(_tdmStartSlot)
                                       let portAddress = firstPortAddress
                                       let _ = firstPortAddress += _tdmChannelOffset
                                       select new
                                       {
                                           madiConnector,
                                           portAddress
                                       }).ToArray();

            foreach (var port in connectedConnectors)
            {
                port.madiConnector.ConfigureConnectionsToTdmSlots(_tdmChannelOffset, port.portAddress);
            }

            // Ports beyond the needed count are disconnected so they carry no stale slots.
            foreach (var madiConnector in connectorsArray.Skip(_tdmStartSlot))
            {
                madiConnector.DisconnectFromTdmSlots();
            }
        }

        private readonly int _tdmStartSlot;
        private readonly ushort _tdmChannelOffset;
    }
}
