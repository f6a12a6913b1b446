/*
 * Keeps one byte from a packet, read at the offset named by the first constant of the nested
 * offset table.
 */
using System;

namespace SyncCard
{
	public class ResourceContextRegistryTree : EventArgs
	{
		#region PacketOffsets enum
		/// <summary>
		/// Offsets into the packet; only the zero offset is read here.
		/// </summary>
		public class PageQueueRegistryTree
		{
			public const byte EnableRS422Strap = 0;
			public const byte MakeModelPower = 1;
			public const byte TestStreamSettingsStrap = 2;
			public const byte SetMenuBand = 3;
			public const byte PluginTestStream = 4;
		}
		#endregion

		readonly byte value;

		public ResourceContextRegistryTree(byte[] packet)
		{
			value = packet[PageQueueRegistryTree.EnableRS422Strap];
		}

		public byte TestStream => value;
	}
}
