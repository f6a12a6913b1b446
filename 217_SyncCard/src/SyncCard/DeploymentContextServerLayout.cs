/*
 * Event arguments that decode a five-byte packet into two 16-bit values and a status object built
 * from the fifth byte.
 */
using System;

namespace SyncCard
{
	public class DeploymentContextServerLayout : EventArgs
	{
		private readonly int firstValue;
		private readonly int secondValue;
		private readonly SelectionTableServerLayout status;

		public DeploymentContextServerLayout(byte[] data)
		{
			// Both values are little-endian: bytes 0x10 then 0x27 give 10000.
			firstValue = data[0] | (data[1] << 8);
			secondValue = data[2] | (data[3] << 8);
			// Only data[4] feeds the status, and any bytes past it are ignored.
			status = new SelectionTableServerLayout(data[4]);
		}

		public int DeployIcon
		{
			get { return firstValue; }
		}

		public int PrintStub
		{
			get { return secondValue; }
		}

		public SelectionTableServerLayout DisconnectAspect
		{
			get { return status; }
		}
	}
}
