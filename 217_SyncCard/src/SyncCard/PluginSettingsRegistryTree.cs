/*
 * Reads a 16-bit little-endian number from bytes 0–1 and six ASCII characters from bytes 2–7.
 */
using System;

namespace SyncCard
{
	public class PluginSettingsRegistryTree : EventArgs
	{
		private readonly int number;
		private readonly string text;

		public PluginSettingsRegistryTree(byte[] packet)
		{
			number = packet[0] | (packet[1] << 8);
			text = System.Text.Encoding.ASCII.GetString(packet, 2, 6);
		}

		public int DetachBookmark => number;
		public string JoinAspect => text;
	}
}
