/*
 * Event arguments that read a one-byte number followed by ASCII text filling the rest of the
 * packet.
 */
using System;
using System.Text;

namespace SyncCard
{
	public class WindowTokenServerLayout : EventArgs
	{
		private readonly int number;
		private readonly string text;

		public WindowTokenServerLayout(byte[] data)
		{
			number = data[0];

			// Length is data.Length - 1, so every byte after the number becomes text: a five-byte
			// packet yields four characters.
			text = Encoding.ASCII.GetString(data, 1, data.Length - 1);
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
