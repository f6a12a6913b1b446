/*
 * Contract for receiving a tile input event identified by an integer.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public interface IHandlesTileInput
    {
        void HandleEvent(int i);
    }
}
