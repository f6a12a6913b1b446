/*
 * Contract for reacting when a tile disconnects.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
   internal interface IHandlesTileDisconnect
   {
      void HandleTileDisconnect();
   }
}
