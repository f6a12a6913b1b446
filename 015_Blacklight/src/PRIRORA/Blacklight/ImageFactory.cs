/*
 * Places connectors onto consecutive 64-slot TDM blocks, starting at index times the Blacklight
 * channel count for the sample rate. Connectors beyond those the channel count covers are
 * disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Blacklight
{
	internal class ImageFactory
	: ActivatorManager
	{
		private
	readonly
	ushort blacklightChannelCount;
	
		private
	readonly
	int startSlot;
	
		private
	readonly
	int connectedPortCount;
	
		public
		ImageFactory (
	int
	index, 
	SampleRate
	sampleRate)
		{
			this. blacklightChannelCount =
	sampleRate.BlacklightConnectionChannelCount();
			this. startSlot =
	index * (int)this. blacklightChannelCount;
			// Integer division truncates, so a channel count below 64 connects no connector at
			// all.
			this. connectedPortCount =
	(int)this. blacklightChannelCount / 64;
		}
	
		public
		override
	void
		AttachNetworkAndClearServer (
	IEnumerable<MadiConnector> connectors)
		{
			PriroraAssert. Assert(connectors != null);
			MadiConnector[] connectorArray = connectors.ToArray();
			int num = this. startSlot;
			// For example, index 2 with 128 channels gives start slot 256 and two ports: the first
			// connector gets slots from 256, the second from 320, and the rest are disconnected.
			foreach (MadiConnector connector in connectorArray.Take(this. connectedPortCount))
			{
				connector. ConfigureConnectionsToTdmSlots(64, num);
				num += 64;
			}
			foreach (MadiConnector unusedConnector in connectorArray.Skip(this. connectedPortCount))
			{
				unusedConnector. DisconnectFromTdmSlots();
			}
		}
	
		public
		override
	string
		ToString ()
		{
			return string. Format("TdmConfiguration [BL chan count: {0}][start slot: {1}][connected MADI ports: {2}]", this. blacklightChannelCount, this. startSlot, this. connectedPortCount);
		}
	}
	
}
