/*
 * Two packet wrappers: one builds a state object from byte 0, the other reads an index from byte 0
 * and ASCII text from the rest.
 */
using System;

namespace SyncCard
{
	public class TemplateCollectionRegistryTree : EventArgs
	{
		private readonly PathServiceRegistryTree value;

		public TemplateCollectionRegistryTree(byte[] packet)
		{
			value = new PathServiceRegistryTree(packet[0]);
		}

		public PathServiceRegistryTree TestStream => value;
	}

	public class ToolbarSetRegistryTree : EventArgs
	{
		const int CFRAMEPOS = 0;
		const int CHARPOS = 1;

		readonly int index;
		readonly string text;

		public ToolbarSetRegistryTree(byte[] packet)
		{
			index = packet[CFRAMEPOS];
			// A count of packet.Length - 1 makes the text run from byte 1 to the packet's end.
			text = System.Text.Encoding.ASCII.GetString(packet, CHARPOS, packet.Length - 1);
		}
		public int DetachBookmark => index;
		public string JoinAspect => text;
	}
}
