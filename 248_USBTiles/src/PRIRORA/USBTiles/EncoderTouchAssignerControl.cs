/*
 * Reports an encoder's touch input as switch presses and releases, and passes each touch change to
 * the paired EncoderPositionAssignerControl so that it sends touch events and shows touch in its
 * legend; Prepare and Display ignore their arguments.
 */
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public class EncoderTouchAssignerControl : TileInputAssignerControl, DeviceManagement.IO.IHandlesTileDisconnect
    {
        private readonly EncoderPositionAssignerControl m_positionAssignerControl;
        private bool m_lastState;

        public EncoderTouchAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderTouch, EncoderPositionAssignerControl postionAssignerControl)
            : base(name, regularity, regular, index, encoderTouch)
        {
            m_positionAssignerControl = postionAssignerControl;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HandleEvent(int state)
        {
            // A positive state counts as touched; PrePress is sent before Press, and m_lastState
            // records the hold for disconnect handling.
            if (state > 0)
            {
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
                m_lastState = true;
                m_positionAssignerControl.HandleTouchEvent(true);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
                m_lastState = false;
                m_positionAssignerControl.HandleTouchEvent(false);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Releases only a held touch, and does not notify the position control, which handles its
        /// own touch-off on disconnect.
        /// </summary>
        protected override void ProcessDisconnection()
        {
            if (m_lastState)
            {
                Send(SwitchValueEventArgs.Release);
                m_lastState = false;
            }
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }
    }
}
