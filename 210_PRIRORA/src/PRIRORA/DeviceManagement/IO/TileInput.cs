/*
 * Forwards raw tile input to a single handler and counts every event as activity on one inactivity
 * counter that all instances share.
 */
using PRIRORA.RalneRen.InputMonitor;

namespace PRIRORA.DeviceManagement.IO
{
    public class TileInput : IReportsTileInput
    {
        private static readonly InputInactivityCounter s_inputInactivityCounter = new InputInactivityCounter();
        private IHandlesTileInput _inputHandler;

        public static InputInactivityCounter InputInactivityCounter => s_inputInactivityCounter;

        public void SetTileInputHandler(IHandlesTileInput handler)
        {
            _inputHandler = handler;
        }

        public void HandleEvent(int i)
        {
            _inputHandler?.HandleEvent(i);

            // The reset happens even when no handler is set, so the input still counts as
            // activity.
            InputInactivityCounter?.ResetInactivityCount();
        }
    }
}
