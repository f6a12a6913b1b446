/*
 * Event arguments that decode a five-byte packet into two little-endian 16-bit values and a
 * TeltanexQueueServerLayout status built from the fifth byte.
 */
using System;

namespace SyncCard
{
	public class PaneSiteServerLayout : EventArgs
	{
		private readonly int firstValue;
		private readonly int secondValue;
		private readonly TeltanexQueueServerLayout status;

		public PaneSiteServerLayout(byte[] data)
		{
			// data[0]=0xFF and data[1]=0x00 give 255, and 0x00 then 0x01 give 256.
			firstValue = data[0] | (data[1] << 8);
			secondValue = data[2] | (data[3] << 8);
			// Bytes after data[4] are not read.
			status = new TeltanexQueueServerLayout(data[4]);
		}

		public int DeployIcon
		{
			get { return firstValue; }
		}

		public int PrintStub
		{
			get { return secondValue; }
		}

		public TeltanexQueueServerLayout DisconnectAspect
		{
			get { return status; }
		}
	}
}
