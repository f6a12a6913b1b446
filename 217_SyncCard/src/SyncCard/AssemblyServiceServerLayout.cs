/*
 * Event arguments that decode a packet into a 16-bit number and a six-character ASCII string, both
 * read-only after construction.
 */
using System;
using System.Text;

namespace SyncCard
{
	public class AssemblyServiceServerLayout : EventArgs
	{
		private readonly int number;
		private readonly string text;

		public AssemblyServiceServerLayout(byte[] data)
		{
			// Low byte first: data[0]=0x34 and data[1]=0x12 give 0x1234.
			number = data[0] | (data[1] << 8);

			// Reads exactly bytes 2 to 7, so data must hold at least eight bytes.
			text = Encoding.ASCII.GetString(data, 2, 6);
		}

		public int SearchPartition
		{
			get { return number; }
		}

		public string DeployIcon
		{
			get { return text; }
		}
	}
}
