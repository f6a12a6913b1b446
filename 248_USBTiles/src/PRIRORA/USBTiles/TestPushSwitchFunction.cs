using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Test function that maintains the state of a push switch behind the
    /// scenes if desired, too.
    /// </summary>
    public class TestPushSwitchFunction : TileTestFunction
    {
        private bool m_OnState = false;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="regularity">Regularity</param>
		/// <param name="regular">Regular</param>
		/// <param name="index">Index</param>
		public TestPushSwitchFunction(string name, AssignerRegularity regularity, int regular, int index)
           : base(name, regularity, regular, index, DisplayAs.Push, null)
        {
        }

        /// <summary>
        /// Initialise myself and send prepare event to getter
        /// </summary>
        internal override void SelectAssistant()
        {
            // Soak and PassThrough start off like AlwaysOff; only AlwaysOn starts on.
            switch (TestMode)
            {
                case TileTestModeType.AlwaysOff:
                case TileTestModeType.PassThrough:
                case TileTestModeType.Soak:
                    // Indicate to cue that we are off by default
                    m_OnState = false;
                    break;
                case TileTestModeType.AlwaysOn:
                    m_OnState = true;
                    break;
            }

            SendSwitchState(m_OnState);
        }

        /// <summary>
        /// Overriden to listen for push switch change events
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs args = e as SwitchValueEventArgs;
            if (args == null)
            {
                return;
            }

            // PassThrough and Soak ignore input.
            switch (TestMode)
            {
                // In AlwaysOff, Push toggles the state, PressImmediatelyRelease forces on and
                // Release forces off; any event resends the state.
                case TileTestModeType.AlwaysOff:
                    switch (args.SwitchValue)
                    {
                        case SwitchEventType.Push:
                            m_OnState = !m_OnState;
                            break;

                        case SwitchEventType.PressImmediatelyRelease:
                            m_OnState = true;
                            break;

                        case SwitchEventType.Release:
                            m_OnState = false;
                            break;
                    }
                    // Cycle state on push
                    SendSwitchState(m_OnState);
                    break;

                case TileTestModeType.AlwaysOn:
                    // Ignore switch on/off while in always on test mode
                    // But any other event makes it go off
                    if (args.SwitchValue == SwitchEventType.Push || args.SwitchValue == SwitchEventType.PressImmediatelyRelease)
                    {
                        SendSwitchState(false);
                    }

                    break;
            }
        }

        /// <summary>
        /// Send the switch to state onState to the backend
        /// </summary>
        /// <param name="onState">true for on, false for off</param>
        internal virtual void SendSwitchState(bool onState)
        {
            SendToDisplays(onState ? LedArgsOn : LedArgsOff);
        }
    }
}
