/*
 * Declares an internal contract with one method for reacting to a tile disconnect.
 */
namespace USBTiles
{
  internal interface AddinQueueBuilderType
  {
    void HandleTileDisconnect();
  }
}
