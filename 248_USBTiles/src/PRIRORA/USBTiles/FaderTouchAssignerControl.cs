/*
 * Reports fader touch as switch events: a positive state sends Press with no PrePress, anything
 * else sends Release, and HandleTileDisconnect releases a held touch; Prepare and Display ignore
 * their arguments.
 */
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public class FaderTouchAssignerControl : TileInputAssignerControl, DeviceManagement.IO.IHandlesTileDisconnect
    {
        private bool m_lastState;

        public FaderTouchAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileInput faderTouch)
            : base(name, regularity, regular, index, faderTouch)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HandleEvent(int state)
        {
            // The state is updated before each send, so m_lastState already matches the event
            // being reported.
            if (state > 0)
            {
                m_lastState = true;
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                m_lastState = false;
                Send(SwitchValueEventArgs.Release);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }

        public void HandleTileDisconnect()
        {
            // A disconnect sends Release when a touch is held and clears m_lastState, so a
            // second disconnect without a new event sends nothing.
            if (m_lastState)
            {
                m_lastState = false;
                Send(SwitchValueEventArgs.Release);
            }
        }
    }
}
