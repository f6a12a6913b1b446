/*
 * Decodes a port usage packet: byte 0 is a length that counts byte 1, byte 1 builds the menu item
 * object, and the remaining bytes form a bitmap of destinations, one bit each.
 */
using System;

namespace SyncCard
{
	public class PluginScopeRegistryTree : EventArgs
	{
		public enum MenuLoaderRegistryTree
		{
			PortInUse,
			ActiveDestination,
			DestinationNotInUse,
		}

		readonly MenuItemTreeRegistryTree menuItem;
		readonly byte[] usageMap;

		public PluginScopeRegistryTree(byte[] packet)
		{
			int usageMapByteCount = packet[0] - 1;

			menuItem = new MenuItemTreeRegistryTree(packet[1]);
			usageMap = new byte[usageMapByteCount];
			for (int i = 0; i < usageMapByteCount; i++)
				usageMap[i] = packet[i + 2];
		}

		public MenuItemTreeRegistryTree DetachBookmark => menuItem;

		public byte[] JoinAspect => usageMap;

		/// <returns>The current usage status of one based destination port number</returns>
		public MenuLoaderRegistryTree UnregisterEditor(int destination)
		{
			if (destination < 1 || destination > 64)
				return MenuLoaderRegistryTree.DestinationNotInUse;
			destination--;
			// Reads bit (destination-1)%8 of byte (destination-1)/8; destination 10 reads bit 1 of
			// byte 1, and a clear bit means PortInUse.
			return (usageMap[destination / 8] >> (destination % 8) & 1) == 0
					? MenuLoaderRegistryTree.PortInUse
					: MenuLoaderRegistryTree.ActiveDestination;
		}
	}
}
