/*
 * Turns a tile switch input into press and release events for the assigner. A positive state sends
 * Press and a zero or negative state sends Release, with a flag tracking whether a press is still
 * outstanding. On disconnection, an outstanding press is closed with a synthetic Release so
 * receivers are not left holding a pressed switch.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// DisplayControl that sends press and release events from a tile switch input.
    /// </summary>
    public class TileSwitchAssignerControl : TileInputAssignerControl,
                                          IHandlesTileDisconnect
    {
        private bool isAnyTilePressed;
        public TileSwitchAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileInput encoderSwitch)
            : base(name, regularity, regular, index, encoderSwitch)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
            //relax
        }

        public override void HandleEvent(int state)
        {
            if (state > 0)
            {
                // The flag is set before Press goes out and cleared after Release, so it is true
                // throughout any press being delivered.
                isAnyTilePressed = true;
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
                isAnyTilePressed = false;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // do nothing
        }

        protected override void ProcessDisconnection()
        {
            // No Release is sent if the switch was already up, so a disconnect never produces an
            // unmatched release.
            if (isAnyTilePressed)
            {
                Send(SwitchValueEventArgs.Release);
                isAnyTilePressed = false;
            }
        }

        public void HandleTileDisconnect()
        {
            ProcessDisconnection();
        }
    }
}
