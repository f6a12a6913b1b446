/*
 * Connects as many connectors as the Blacklight channel count holds MADI channel blocks, gives
 * each one madiChannelCount TDM slots, and disconnects the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Blacklight
{
	internal class MenuLayout
	: ActivatorManager
	{
		private
	readonly
	int connectedPortCount;
	
		private
	readonly
	ushort madiChannelCount;
	
		public
		MenuLayout (
	SampleRate
	sampleRate)
		{
			this. madiChannelCount =
	sampleRate.MadiConnectionChannelCount();
			this. connectedPortCount =
	sampleRate.BlacklightConnectionChannelCount() / this. madiChannelCount;
		}
	
		public
		override
	void
		AttachNetworkAndClearServer (
	IEnumerable<MadiConnector> connectors)
		{
			PriroraAssert. Assert(connectors != null);
			MadiConnector[] connectorArray = connectors.ToArray();
			// Slot offsets start from the first connector's Index and step one block per
			// connector; First throws on an empty sequence. For example, Index 1 with 64 channels
			// gives slots from 64, then from 128.
			int num = connectorArray. First().Index;
			foreach (MadiConnector connector in connectorArray.Take(this. connectedPortCount))
			{
				connector. ConfigureConnectionsToTdmSlots(this. madiChannelCount, num * this. madiChannelCount);
				num++;
			}
			foreach (MadiConnector unusedConnector in connectorArray.Skip(this. connectedPortCount))
			{
				unusedConnector. DisconnectFromTdmSlots();
			}
		}
	}
	
}
