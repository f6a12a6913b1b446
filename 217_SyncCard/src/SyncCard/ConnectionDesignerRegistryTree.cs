/*
 * Carries a single value taken from the first packet byte, ranging 0 to 255.
 */
using System;

namespace SyncCard
{
	public class ConnectionDesignerRegistryTree : EventArgs
	{
		private readonly int value;

		public ConnectionDesignerRegistryTree(byte[] packet)
		{
			value = packet[0];
		}

		public int TestStream => value;
	}
}
