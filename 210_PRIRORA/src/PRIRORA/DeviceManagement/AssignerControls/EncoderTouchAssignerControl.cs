/*
 * Turns an encoder's touch input into switch events and passes the touch state on to the paired
 * position control. A positive state sends PrePress then Press. Zero or a negative state sends
 * Release. The touched flag records whether a Release is still owed, so that a tile disconnect
 * sends one only when a touch is outstanding.
 */
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class EncoderTouchAssignerControl : TileInputAssignerControl, IHandlesTileDisconnect
    {
        private readonly EncoderPositionAssignerControl postionAssignerControl;
        private bool touched;

        public EncoderTouchAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderTouch, EncoderPositionAssignerControl postionAssignerControl)
            : base(name, regularity, regular, index, encoderTouch)
        {
            this.postionAssignerControl = postionAssignerControl;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HandleEvent(int state)
        {
            if (state > 0)
            {
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
                touched = true;
                // The position control hears about the touch after the switch events have been
                // sent.
                postionAssignerControl.HandleTouchEvent(true);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
                touched = false;
                postionAssignerControl.HandleTouchEvent(false);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }

        protected override void ProcessDisconnection()
        {
            // This check stops a disconnect while untouched from sending a Release with no
            // matching Press.
            if (!touched)
                return;

            Send(SwitchValueEventArgs.Release);
            touched = false;
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }
    }
}
