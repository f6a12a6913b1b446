/*
 * Declares a single callback for reacting when a tile disconnects.
 */
namespace USBTiles
{
   internal interface ContextStack
   {
      void HandleTileDisconnect();
   }
}
