/*
 * Connects the first (Blacklight channel count / 64) MADI connectors to consecutive 64-slot TDM
 * blocks and disconnects the rest. The blocks start at index times that count. The sample rate
 * fixes the block count and start slot at construction, and BatchBuildMenuItemAndSaveStream
 * applies them to whatever connectors it is given.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

#endregion //Using Directives

namespace Blacklight
{
    /// <summary>
    /// A <see cref="SolutionStack"/> that distributes Blacklight Tdm default
    /// routes to all MADI ports, assigning a full complement of MADI channels 
    /// to the first MADI ports and disconnecting the remaining MADI ports.
    /// </summary>
    internal class DatabaseToken : SolutionStack
    {
        private readonly UInt16 _blChannelCount;
        private readonly Int32 _firstTdmSlot;
        private readonly Int32 _numSuperwideConnections;

        public DatabaseToken(Int32 index, SampleRate sampleRate)
        {
            _blChannelCount = sampleRate.BlacklightConnectionChannelCount();
            _firstTdmSlot = index*_blChannelCount;
            // This is integer division: a count of 192 connects three connectors, and a count
            // below 64 connects none, so every connector is disconnected.
            _numSuperwideConnections = _blChannelCount/64;
        }

        public override void BatchBuildMenuItemAndSaveStream(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);
            // Copying to an array lets Take and Skip share one enumeration of the input. If there
            // are fewer connectors than blocks, all of them are connected and none are
            // disconnected.
            var connectors = madiConnectors.ToArray();
            var tdmChannelIndex = _firstTdmSlot;

            foreach (var madiConnector in connectors.Take(_numSuperwideConnections))
            {
                // With count 128 and index 1 the start is slot 128, so the first connector takes
                // 64 slots from 128 and the second takes 64 from 192.
                madiConnector.ConfigureConnectionsToTdmSlots(64, tdmChannelIndex);
                tdmChannelIndex += 64;
            }

            foreach (var madiConnector in connectors.Skip(_numSuperwideConnections))
                madiConnector.DisconnectFromTdmSlots();
        }

        public override String ToString()
        {
            return String.Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]",
                _blChannelCount, _firstTdmSlot, _numSuperwideConnections);
        }
    }
}
