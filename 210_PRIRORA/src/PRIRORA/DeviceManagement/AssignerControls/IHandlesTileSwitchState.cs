/*
 * Lets a tile control receive an integer switch state to act on.
 */
namespace PRIRORA.DeviceManagement.AssignerControls
{
    public interface IHandlesTileSwitchState
    {
        void HandleSwitchState(int state);
    }
}
