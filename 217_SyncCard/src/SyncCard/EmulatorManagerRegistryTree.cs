/*
 * Splits a packet into an id byte and the eight bytes after it; packets shorter than nine bytes
 * throw.
 */
using System;

namespace SyncCard
{
	public class EmulatorManagerRegistryTree : EventArgs
	{
		readonly byte id;
		readonly byte[] data;

		public EmulatorManagerRegistryTree(byte[] packet)
		{
			id = packet[0];
			data = new byte[8];
			for (int i = 0; i < 8; i++)
				data[i] = packet[i + 1];
		}

		public byte DetachBookmark => id;

		public byte[] JoinAspect => data;
	}
}
