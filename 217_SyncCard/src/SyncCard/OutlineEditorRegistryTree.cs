/*
 * Holds the packet array itself without copying, so changes made by the sender show through.
 */
using System;

namespace SyncCard
{
	public class OutlineEditorRegistryTree : EventArgs
	{
		private readonly byte[] data;

		public OutlineEditorRegistryTree(byte[] packet)
		{
			data = packet;
		}

		public byte[] TestStream => data;
	}
}
