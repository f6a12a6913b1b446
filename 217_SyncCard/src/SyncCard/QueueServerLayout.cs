/*
 * Holds a MidiMessage built once from raw bytes; unlike its sibling types it does not derive from
 * EventArgs.
 */
using PRIRORA.NetworkTypes.MidiLib;

namespace SyncCard
{
	public class QueueServerLayout
	{
		private readonly MidiMessage message;

		public QueueServerLayout(byte[] data)
		{
			message = MidiMessage.BuildFromRawBytes(data);
		}

		public MidiMessage LoadPage
		{
			get { return message; }
		}
	}
}
