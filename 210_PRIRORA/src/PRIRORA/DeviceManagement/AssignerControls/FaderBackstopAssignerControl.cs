/*
 * Treats the fader backstop as pressed only while the tile input reports a touch and the backstop
 * switch controller reports the fader as touched. Tile events and fader touch changes both run
 * ProcessChange. That method sends PrePress and Press when both conditions first hold, and Release
 * once either one lapses. For example, with the tile touched and the fader not, nothing is sent.
 * Touching the fader then sends PrePress and Press, and releasing the tile sends Release.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class FaderBackstopAssignerControl : TileInputAssignerControl, IHandlesTileDisconnect
    {
        private bool pressed;
        private bool tileTouched;
        private readonly FaderBackstopSwitchController backstopSwitchController;

        public FaderBackstopAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
                                            FaderBackstopSwitchController backstopSwitchController)
            : base(name, regularity, regular, index, backstopSwitchController)
        {
            this.backstopSwitchController = backstopSwitchController;
            // The control registers itself here so that the controller can call
            // HandleFaderTouchStateChanged when the fader's touch state changes.
            backstopSwitchController.SetFaderBackstopAssignerControl(this);
        }

        public override void Prepare(PrepareEventArgs e) { }

        public override void HandleEvent(int state)
        {
            tileTouched = state > 0;

            ProcessChange();
        }

        public override void Display(ValueEventArgs e) { }

        public void HandleFaderTouchStateChanged()
        {
            ProcessChange();
        }

        private void ProcessChange()
        {
            if (tileTouched && backstopSwitchController.FaderTouched)
            {
                // The pressed flag keeps repeated events from sending the same transition twice.
                if (pressed) return;
                pressed = true;
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                if (!pressed) return;
                Send(SwitchValueEventArgs.Release);
                pressed = false;
            }
        }

        protected override void ProcessDisconnection()
        {
            // A disconnect releases an outstanding press, so a receiver is not left holding a
            // switch down.
            if (!pressed)
                return;

            Send(SwitchValueEventArgs.Release);
            pressed = false;
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }
    }
}
