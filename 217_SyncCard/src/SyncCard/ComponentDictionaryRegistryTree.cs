/*
 * Reads two 16-bit values and a state byte from a packet of at least five bytes.
 */
using System;

namespace SyncCard
{
	public class ComponentDictionaryRegistryTree : EventArgs
	{
		private readonly ViewDictionaryRegistryTree state;
		private readonly int firstValue;
		private readonly int secondValue;

		public ComponentDictionaryRegistryTree(byte[] packet)
		{
			// Little-endian: bytes 0x34, 0x12 give 0x1234 (4660).
			firstValue = packet[0] | (packet[1] << 8);
			secondValue = packet[2] | (packet[3] << 8);
			state = new ViewDictionaryRegistryTree(packet[4]);
		}

		public int JoinAspect => firstValue;

		public int UnregisterEditor => secondValue;

		public ViewDictionaryRegistryTree InsertPane => state;
	}
}
