/*
 * Contract for receiving a tile switch state passed as an integer.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public interface IHandlesTileSwitchState
    {
        void HandleSwitchState(int state);
    }
}
