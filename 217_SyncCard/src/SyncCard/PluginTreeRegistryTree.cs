/*
 * Builds a MIDI message from the raw packet bytes and exposes it.
 */
using PRIRORA.NetworkTypes.MidiLib;

namespace SyncCard
{
	public class PluginTreeRegistryTree
	{
		private readonly MidiMessage message;

		public PluginTreeRegistryTree(byte[] packet)
		{
			message = MidiMessage.BuildFromRawBytes(packet);
		}

		public MidiMessage TestStream => message;
	}
}
