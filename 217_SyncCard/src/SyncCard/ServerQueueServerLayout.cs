/*
 * Event arguments that split a packet into a leading number byte and a fresh eight-byte copy of
 * the bytes after it.
 */
using System;

namespace SyncCard
{
	public class ServerQueueServerLayout : EventArgs
	{
		private readonly byte number;
		private readonly byte[] values;

		public ServerQueueServerLayout(byte[] data)
		{
			number = data[0];

			// Copies data[1] to data[8], so data needs at least nine bytes and later bytes are
			// ignored.
			values = new byte[8];

			for (var i = 0; i < 8; ++i)
				values[i] = data[i + 1];
		}

		public byte SearchPartition
		{
			get { return number; }
		}

		public byte[] DeployIcon
		{
			get { return values; }
		}
	}
}
