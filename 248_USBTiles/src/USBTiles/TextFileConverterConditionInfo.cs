/*
 * Contract for types that must react when a tile disconnects.
 */
namespace USBTiles
{
    internal interface TextFileConverterConditionInfo
    {
        void HandleTileDisconnect();
    }
}
