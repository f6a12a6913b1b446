/*
 * Reports a fader backstop switch as switch events: a positive state sends PrePress then Press,
 * anything else sends Release, and a disconnect sends Release only if the switch was left pressed;
 * Prepare and Display ignore their arguments.
 */
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public class FaderBackstopAssignerControl : TileInputAssignerControl, DeviceManagement.IO.IHandlesTileDisconnect
    {
        private bool m_lastState;

        public FaderBackstopAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileInput backstopSwitch)
            : base(name, regularity, regular, index, backstopSwitch)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HandleEvent(int state)
        {
            if (state > 0)
            {
                // The flag is set before sending, so a disconnect arriving while these sends run
                // still releases.
                m_lastState = true;
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
                m_lastState = false;
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }

        protected override void ProcessDisconnection()
        {
            // Clearing the flag stops a second disconnect from sending a duplicate Release.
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
