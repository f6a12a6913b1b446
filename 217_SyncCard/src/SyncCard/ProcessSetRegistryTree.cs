/*
 * Reads two little-endian 16-bit values from bytes 0–3, then builds a state object from byte 4.
 */
using System;

namespace SyncCard
{
	public class ProcessSetRegistryTree : EventArgs
	{
		private readonly FileEventArgsRegistryTree state;
		private readonly int firstValue;
		private readonly int secondValue;

		public ProcessSetRegistryTree(byte[] packet)
		{
			firstValue = packet[0] | (packet[1] << 8);
			secondValue = packet[2] | (packet[3] << 8);
			state = new FileEventArgsRegistryTree(packet[4]);
		}

		public int JoinAspect => firstValue;
		public int UnregisterEditor => secondValue;
		public FileEventArgsRegistryTree InsertPane => state;
	}
}
