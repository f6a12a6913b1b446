/*
 * TDM configuration that sizes each connector's block by the sample rate's MADI connection channel
 * count. It connects as many connectors as fit into the Blacklight connection channel count and
 * disconnects the rest.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    internal class RegistryContext : FormProvider
    {
        private readonly int connectorCount;

        private readonly ushort channelsPerConnector;

        public RegistryContext(SampleRate sampleRate) {
            channelsPerConnector = sampleRate.MadiConnectionChannelCount();
            connectorCount = sampleRate.BlacklightConnectionChannelCount() / channelsPerConnector;
        }

        public override void OpenDomainAndClonePane(IEnumerable<MadiConnector> connectors) {
            PriroraAssert.Assert(connectors != null);
            MadiConnector[] connectorArray = connectors.ToArray();
            // Slots start at the first connector's Index times channelsPerConnector, so First()
            // throws on an empty sequence; with 32 channels per connector and Index 3, slots begin
            // at 96, then 128.
            int slot = connectorArray.First().Index * channelsPerConnector;
            foreach (MadiConnector connector in connectorArray.Take(connectorCount)) {
                connector.ConfigureConnectionsToTdmSlots(channelsPerConnector, slot);
                slot += channelsPerConnector;
            }
            foreach (MadiConnector connector in connectorArray.Skip(connectorCount)) {
                connector.DisconnectFromTdmSlots();
            }
        }
    }
}
