/*
 * Single callback for reacting when a tile disconnects.
 */
namespace PRIRORA.DeviceManagement.IO
{
    public interface IHandlesTileDisconnect
    {
        void HandleTileDisconnect();
    }
}
