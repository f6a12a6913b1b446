/*
 * Connects the first few MADI connectors to consecutive TDM blocks, each one MADI channel count
 * wide, and disconnects the rest. The sample rate sets the block size and the number of connected
 * connectors at construction.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    internal class ToolbarManager : SolutionStack
    {
        private readonly Int32 _firstSlot;
        private readonly UInt16 _numTdmChansPerMadi;

        public ToolbarManager(SampleRate sampleRate)
        {
            _numTdmChansPerMadi = sampleRate.MadiConnectionChannelCount();
            // Integer division gives the number of connectors to connect: a Blacklight count of
            // 128 with 64 MADI channels gives 2.
            _firstSlot = sampleRate.BlacklightConnectionChannelCount() / _numTdmChansPerMadi;
        }

        public override void BatchBuildMenuItemAndSaveStream(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);
            var connectors = madiConnectors.ToArray();
            // Slots start at the first connector's Index times the block size, so Index 2 with 64
            // channels starts at slot 128. First throws on an empty sequence.
            var tdmChannelIndex = connectors.First().Index*_numTdmChansPerMadi;

            foreach (var madiConnector in connectors.Take(_firstSlot))
            {
                madiConnector.ConfigureConnectionsToTdmSlots(_numTdmChansPerMadi, tdmChannelIndex);
                tdmChannelIndex += _numTdmChansPerMadi;
            }

            foreach (var madiConnector in connectors.Skip(_firstSlot))
                madiConnector.DisconnectFromTdmSlots();
        }
    }
}
