/*
 * Assigns consecutive blocks of 64 TDM slots to MADI connectors, starting at a slot derived from
 * the start index and the sample rate's connection channel count. Connectors beyond what that
 * count covers are disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;


using PRIRORA.UtilsLib;

namespace Blacklight
{

	class StubDesigner : OutlineContextStubLoader
	{

		private readonly ushort connectionChannelCount;
		private readonly int startSlot;
		private readonly int availableMadiPorts;

		public StubDesigner(int startSlot, SampleRate sampleRate) {
			connectionChannelCount = sampleRate.BlacklightConnectionChannelCount();
			this.startSlot = startSlot * connectionChannelCount;
			// Integer division: a count of 128 with start index 1 gives start slot 128 and two
			// ports, at slots 128 and 192. A count under 64 gives none, so every connector is
			// disconnected.
			availableMadiPorts = connectionChannelCount / 64;
		}

		public void DeployMemoryAndTestStream(IEnumerable<MadiConnector> madiConnectors) {
			var madiConnectorArray = madiConnectors.ToArray();
			var index = startSlot;
			foreach(var madiPort in madiConnectorArray.Take(availableMadiPorts)) {
				madiPort.ConfigureConnectionsToTdmSlots(64, index);
				index += 64;
			}
			foreach(var madiPort in madiConnectorArray.Skip(availableMadiPorts)) {
				madiPort.DisconnectFromTdmSlots();
			}
		}

		public override string ToString() {
			return String.Format("TdmBlockConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", connectionChannelCount, startSlot, availableMadiPorts);
		}

	}

}
