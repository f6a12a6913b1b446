/*
 * Declares a single callback for reacting to a tile disconnect.
 */
using System.Collections.Concurrent;

namespace PRIRORA.USBTiles
{
	internal interface ITileDisconnectHandler
	{
		void HandleTileDisconnect();
	}
}
