/*
 * Decodes a status packet: byte 7 gives the vector info from which the frame rate is derived, the
 * timecode is read from the packet under that rate, and bytes 0, 1 and 2 give the header, view
 * state and client settings.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public class PaneResolverRegistryTree : EventArgs
	{
		private readonly ViewDictionaryRegistryTree viewState;
		private readonly ClientSettingsRegistryTree clientSettings;

		readonly Timecode timecode;
		readonly VectorDictionaryRegistryTree vectorInfo;
		readonly byte header;
		readonly CFrameRate frameRate;


		public PaneResolverRegistryTree(byte[] packet)
		{
			int i = 0;
			// Parsed first because the frame rate, and so the timecode decoding, depends on it.
			vectorInfo = new VectorDictionaryRegistryTree(packet[7]);
			frameRate = MemoryProviderRegistryTree.ConnectWindow(vectorInfo);
			timecode = StubLoaderStubLoader.ConnectWindow(frameRate, packet);
			header = packet[i++];
			viewState = new ViewDictionaryRegistryTree(packet[i++]);
			clientSettings = new ClientSettingsRegistryTree(packet[i]);
		}


		public Timecode LoadControl => timecode;

		public CFrameRate QuoteOptions => frameRate;

		public byte NavigateSolution => header;

		public ViewDictionaryRegistryTree SplitStore => viewState;

		public ClientSettingsRegistryTree DisconnectDialog => clientSettings;

		public VectorDictionaryRegistryTree SortForm => vectorInfo;
	}
}
